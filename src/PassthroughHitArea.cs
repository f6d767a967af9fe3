/*
 * Holds a click event on an object that must carry a BoxCollider.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(BoxCollider))]
public class PassthroughHitArea : MonoBehaviour
{
	public UnityEvent OnClick;
}
