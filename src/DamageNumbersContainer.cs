/*
 * A MonoBehaviour component with no fields or behaviour of its own.
 */
using UnityEngine;
using DamageNumberUI;

public class DamageNumbersContainer: MonoBehaviour
{

}
