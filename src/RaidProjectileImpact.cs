/*
 * Records the raid environment an impact effect belongs to and, when its animation completes,
 * raises RaidManager.OnProjectileImpactRemoved with itself if a handler is attached.
 */
using UnityEngine;

public class RaidProjectileImpact : MonoBehaviour, IAnimationStateCompleteListener
{
	private int m_raidEnvironmentIndex;
	
	public int EnvironmentIndex { get { return m_raidEnvironmentIndex; } }

	public void Initialise(int raidEnvironment)
	{
		m_raidEnvironmentIndex = raidEnvironment;
	}

	public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (ManagerCollection.Get<RaidManager>().OnProjectileImpactRemoved != null)
		{
			ManagerCollection.Get<RaidManager>().OnProjectileImpactRemoved(this);
		}
	}
}
