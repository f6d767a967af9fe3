/*
 * Pool of BasePresent instances, through which PresentFactory spawns and despawns presents.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class PresentPool : PrefabPool<BasePresent>
{
}
