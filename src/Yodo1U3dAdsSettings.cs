/*
 * Holds an app key in a public static field that any code can read or reassign.
 */
using UnityEngine;

public class Yodo1U3dAdsSettings
{
    public static string appKey = "YOUR_APP_KEY";
}
