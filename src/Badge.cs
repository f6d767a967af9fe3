/*
 * Empty base component for badge types such as CountBadge to derive from.
 */
using UnityEngine;

public class Badge : MonoBehaviour
{
}
