/*
 * Declares a prefab pool of DamageNumbers, adding nothing to its PrefabPool base.
 */
using UnityEngine;
using DamageNumberUI;

namespace DamageNumberUI
{
	public class DamageNumberPool: PrefabPool<DamageNumbers>
	{
	}
}
