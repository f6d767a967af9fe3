/*
 * Declares a 640 by 1136 base resolution as constants and nothing else.
 */
using UnityEngine;

public class FixPCResolution : MonoBehaviour
{
    private const int BaseWidth = 640;
    private const int BaseHeight = 1136;
}
