/*
 * Keeps its GameObject visible only while a section is loading. Start subscribes to the manager's
 * pre-load and post-load events and then hides the object. OnDestroy unsubscribes.
 */
using UnityEngine;

public class SceneTransitionAnimator : MonoBehaviour
{
	#region UnityMethods
	
	public void Start()
    {
        SceneTransitionManager sceneTransition = ManagerCollection.Get<SceneTransitionManager>();
        sceneTransition.OnPreLoadSection += HandlePreLoadSection;
        sceneTransition.OnPostLoadSection += HandlePostLoadSection;

        // Hidden after subscribing; the subscription is a delegate on this component, so the
        // handlers can still reactivate the object while it is inactive.
        gameObject.SetActive( false);
    }

    public void OnDestroy()
    {
        SceneTransitionManager sceneTransition = ManagerCollection.Get<SceneTransitionManager>();
        sceneTransition.OnPreLoadSection -= HandlePreLoadSection;
        sceneTransition.OnPostLoadSection -= HandlePostLoadSection;
    }
  
	#endregion
  
	#region SceneTransitionCallback

    public void HandlePreLoadSection()
    {
        gameObject.SetActive( true);
    }

    public void HandlePostLoadSection()
    {
        gameObject.SetActive( false);
    }
	#endregion
}
