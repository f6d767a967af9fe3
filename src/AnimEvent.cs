/*
 * Fires groups of UnityEvents by name, either at once or after a per-entry delay run as a
 * coroutine, and offers small destroy and hide helpers that those events can target.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class AnimEvent : MonoBehaviour
{
    [System.Serializable]
    public class EventData
    {
        public string Name;
        public float Delay;
        public UnityEvent Event;
    }
    public EventData[] Events;

    /// <summary>
    /// Every entry whose Name equals key fires, so duplicate names all run; nothing fires while
    /// this component is disabled.
    /// </summary>
    public void TriggerAnimationEvent(string key)
    {
        if (enabled)
        {
            for (int i = 0; i < Events.Length; i++)
            {
                EventData data = Events[i];
                if (data.Name == key)
                {
                    if (data.Delay <= 0)
                    {
                        data.Event.Invoke();
                    }
                    else
                    {
                        StartCoroutine(Invoke(data)); 
                    }
                }
            }
        }
    }

    IEnumerator Invoke(EventData ev)
    {
        // WaitForSeconds uses scaled time, and the coroutine stops if the GameObject is
        // deactivated (for example by HideSelf), so the delayed event then never fires.
        yield return new WaitForSeconds(ev.Delay);
        ev.Event.Invoke();
    }

    public void DestroySelf()
    {
        Destroy(gameObject);
    }

    public void DestroyObject(GameObject obj)
    {
        Destroy(obj);
    }

    public void HideSelf()
    {
        gameObject.SetActive(false);
    }
}
