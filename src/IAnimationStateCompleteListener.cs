using UnityEngine;

/// <summary>
/// Contract for objects that want to be told when an animator state has completed.
/// </summary>
public interface IAnimationStateCompleteListener
{
	/// <summary>
	/// Called when the given animator state has completed.
	/// </summary>
	/// <param name="animator">Animator.</param>
	/// <param name="stateInfo">State info.</param>
	/// <param name="layerIndex">Layer index.</param>
	void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
}
