/*
 * Declares a class with no fields, methods or other members.
 */
using UnityEngine;

public class Yodo1U3dAdvertForIOS
{
}
