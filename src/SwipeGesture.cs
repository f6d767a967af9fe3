/*
 * Forwards left and right swipes from SwipeController to the environment transition animator. It
 * does so only in the player's own dungeon, outside PvP defense setup, while this object is
 * active, the scroll rect is being dragged and location navigation is available, and no transition
 * is already running.
 */
using UnityEngine;
using MelriLor;

public class SwipeGesture : MonoBehaviour
{
	[SerializeField] private SproingyScrollRect m_scrollRect;

	void Start()
	{
		SingletonInstance<SwipeController>.Instance.ShiftLeft += ShiftLeft;
		SingletonInstance<SwipeController>.Instance.ShiftRight += ShiftRight;
	}
	
	private void ShiftRight()
	{
		if (CanShift() && !SingletonInstance<EnvironmentTransitionAnimator>.Instance.IsTransitioning)
		{
			SingletonInstance<EnvironmentTransitionAnimator>.Instance.TransitionRight();
		}
	}
	
	private void ShiftLeft()
	{
		if (CanShift() && !SingletonInstance<EnvironmentTransitionAnimator>.Instance.IsTransitioning)
		{
			SingletonInstance<EnvironmentTransitionAnimator>.Instance.TransitionLeft();
		}
	}
	
	private bool CanShift()
	{
		if (!EnvironmentManager.IsInOwnDungeon || ManagerCollection.Get<CharacterManager>().InPvPDefenseSetup)
		{
			return false;
		}
		
		return gameObject.activeSelf && m_scrollRect.Dragging && ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.LocationNavigation).IsAvailable;
	}
}
