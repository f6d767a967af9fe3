/*
 * Spawns, tracks and ends the visual prefabs for spell effects. SpawnSpellVisuals finds the visual
 * definition for an effect, picks the templates that match the trigger, builds the locations to
 * show each one at, and then instantiates and starts a visual per location. Each spawned visual is
 * recorded under the effect's id when that id is positive, or under its caster otherwise. End,
 * EndVisualsForCaster and EndVisualsForTarget later kill visuals through those records.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpellVisualsManager : MonoBehaviour
{
	/// <summary>
	/// Pairs a spawned visual with the prefab it came from, so duplicate checks can compare prefab
	/// references.
	/// </summary>
	private struct LiveVisual
	{
		public SpellVisual Template;

		public SpellVisual Instance;

		public LiveVisual(SpellVisual template, SpellVisual instance)
		{
			Template = template;
			Instance = instance;
		}
	}

	[SerializeField]
	private SpellVisualCollection m_spellVisualsData;

	/// <summary>
	/// Visuals of effects whose Id is greater than zero, keyed by that Id.
	/// </summary>
	private Dictionary<ulong, List<LiveVisual>> m_spawnedVisualsByEffect = new Dictionary<ulong, List<LiveVisual>>();

	/// <summary>
	/// Visuals of effects whose Id is zero or less, keyed by caster instead.
	/// </summary>
	private Dictionary<ISpellCaster, List<LiveVisual>> m_spawnedVisualsByCaster = new Dictionary<ISpellCaster, List<LiveVisual>>();

	/// <summary>
	/// A scratch list that is reused and cleared for each template, so spawning does not allocate a
	/// new list each time.
	/// </summary>
	private List<ISpellLocation> m_tempSpellLocation = new List<ISpellLocation>();

	private void AddToDictionary<T>(Dictionary<T, List<LiveVisual>> dict, T key, SpellVisualTemplateData template, SpellVisual spellVisual)
	{
		List<LiveVisual> visuals = null;
		// Creates the list for a key only on its first visual.
		if (!dict.TryGetValue(key, out visuals))
		{
			visuals = new List<LiveVisual>();
			dict[key] = visuals;
		}
		visuals.Add(new LiveVisual(template.Template, spellVisual));
	}

	/// <summary>
	/// Kills every instance still alive under the key and then drops the whole entry. A key that is
	/// not present does nothing.
	/// </summary>
	private void KillFromDictionary<T>(Dictionary<T, List<LiveVisual>> dict, T key)
	{
		List<LiveVisual> visuals;
		if (dict.TryGetValue(key, out visuals))
		{
			for (int i = 0; i < visuals.Count; i++)
			{
				// Unity's overloaded equality makes destroyed objects compare equal to null, so
				// visuals that have already gone are skipped.
				if (visuals[i].Instance != null)
				{
					visuals[i].Instance.Kill();
				}
			}
			dict.Remove(key);
		}
	}

	private bool HasLiveVisualForCaster(ISpellCaster caster, SpellVisualTemplateData templateData)
	{
		bool result = false;
		List<LiveVisual> visuals;
		if (m_spawnedVisualsByCaster.TryGetValue(caster, out visuals))
		{
			// Iterates backwards so RemoveAt does not shift entries that have not been checked
			// yet. Destroyed visuals are pruned before matching, so they do not count as live.
			for (int i = visuals.Count - 1; i >= 0; i--)
			{
				if (visuals[i].Instance == null)
				{
					visuals.RemoveAt(i);
				}
			}
			for (int i = 0; i < visuals.Count; i++)
			{
				// Matches on the prefab reference, not the instance.
				if (visuals[i].Template == templateData.Template)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	private bool HasLiveVisualForEffect(ulong id, SpellVisualTemplateData templateData)
	{
		bool result = false;
		List<LiveVisual> visuals;
		if (m_spawnedVisualsByEffect.TryGetValue(id, out visuals))
		{
			for (int i = visuals.Count - 1; i >= 0; i--)
			{
				if (visuals[i].Instance == null)
				{
					visuals.RemoveAt(i);
				}
			}
			for (int i = 0; i < visuals.Count; i++)
			{
				if (visuals[i].Template == templateData.Template)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public void End(ulong ongoingEffectId)
	{
		KillFromDictionary(m_spawnedVisualsByEffect, ongoingEffectId);
	}

	public void EndVisualsForCaster(ISpellCaster caster)
	{
		KillFromDictionary(m_spawnedVisualsByCaster, caster);
	}

	/// <summary>
	/// Kills only the visuals of this effect whose target is the given one. The effect's entry
	/// stays in the dictionary even if its list becomes empty.
	/// </summary>
	public void EndVisualsForTarget(OngoingEffect ongoingEffect, ISpellTarget target)
	{
		List<LiveVisual> visuals;
		if (m_spawnedVisualsByEffect.TryGetValue(ongoingEffect.Id, out visuals))
		{
			for (int i = visuals.Count - 1; i >= 0; i--)
			{
				LiveVisual liveVisual = visuals[i];
				if (liveVisual.Instance != null && liveVisual.Instance.Target == target)
				{
					liveVisual.Instance.Kill();
					visuals.RemoveAt(i);
				}
			}
		}
	}

	public void SpawnSpellVisuals(OngoingEffect ongoingEffect, ISpellTarget target, SpellVisualTriggers trigger, string text)
	{
		// Proceeds for pet casters, or for any caster that is not a NonCharacterCaster.
		if (ongoingEffect.Caster is PetSpellCaster || !(ongoingEffect.Caster is NonCharacterCaster))
		{
			// Looks up the effect's own definition ID first, and falls back to the spell
			// definition ID when that returns null.
			SpellVisualsData spellVisualsData = m_spellVisualsData.GetDefinitionByStringId(ongoingEffect.Definition.ID, false) ?? m_spellVisualsData.GetDefinitionByStringId(ongoingEffect.SpellDefinition.ID, false);
			if (spellVisualsData != null)
			{
				for (int i = 0; i < spellVisualsData.Templates.Count; i++)
				{
					SpellVisualTemplateData spellVisualTemplateData = spellVisualsData.Templates[i];
					// Skips a template when its trigger differs, when it allows only one visual
					// per caster and the caster dictionary already holds a live one, or when it is
					// ApplyEffect_Once and this effect already has one.
					if (spellVisualTemplateData.Trigger != trigger || (!spellVisualTemplateData.AllowMultiplePerCaster && HasLiveVisualForCaster(ongoingEffect.Caster, spellVisualTemplateData)) || (spellVisualTemplateData.Trigger == SpellVisualTriggers.ApplyEffect_Once && HasLiveVisualForEffect(ongoingEffect.Id, spellVisualTemplateData)))
					{
						continue;
					}
					m_tempSpellLocation.Clear();
					List<ISpellLocation> tempSpellLocation = m_tempSpellLocation;
					int maxGeneratorsPerGroup = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().MaxGeneratorsPerGroup;
					// lowestRoomIndex is -1 when the template is a UI visual and 0 otherwise, so UI visuals
					// may use room index -1 while world visuals start at room 0.
					int lowestRoomIndex = (spellVisualTemplateData.UI ? 1 : 0) - 1;
					switch (spellVisualTemplateData.Target)
					{
					case SpellVisualTargets.Caster:
						tempSpellLocation.Add(ongoingEffect.Caster);
						break;
					case SpellVisualTargets.Room:
					case SpellVisualTargets.AdjacentBelow:
					case SpellVisualTargets.AdjacentAbove:
					case SpellVisualTargets.AdjacentBoth:
						tempSpellLocation.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, ongoingEffect.CastRoomIndex));
						// With maxGeneratorsPerGroup 5 and a world visual cast in room 4, room 3
						// is added below. Room 5 above fails the check against 5 and is skipped.
						if ((spellVisualTemplateData.Target == SpellVisualTargets.AdjacentBelow || spellVisualTemplateData.Target == SpellVisualTargets.AdjacentBoth) && ongoingEffect.CastRoomIndex - 1 >= lowestRoomIndex)
						{
							tempSpellLocation.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, ongoingEffect.CastRoomIndex - 1));
						}
						if ((spellVisualTemplateData.Target == SpellVisualTargets.AdjacentAbove || spellVisualTemplateData.Target == SpellVisualTargets.AdjacentBoth) && ongoingEffect.CastRoomIndex + 1 < maxGeneratorsPerGroup)
						{
							tempSpellLocation.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, ongoingEffect.CastRoomIndex + 1));
						}
						break;
					case SpellVisualTargets.RoomBelow:
						if (ongoingEffect.CastRoomIndex - 1 >= lowestRoomIndex)
						{
							tempSpellLocation.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, ongoingEffect.CastRoomIndex - 1));
						}
						break;
					case SpellVisualTargets.RoomAbove:
						if (ongoingEffect.CastRoomIndex + 1 < maxGeneratorsPerGroup)
						{
							tempSpellLocation.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, ongoingEffect.CastRoomIndex + 1));
						}
						break;
					case SpellVisualTargets.CurrentRoom:
						// Unlike Room, this location follows the caster rather than being fixed to
						// the cast room.
						tempSpellLocation.Add(new FollowFloorSpellLocation(ongoingEffect.Caster));
						break;
					case SpellVisualTargets.Targets:
						tempSpellLocation.Add(target);
						break;
					case SpellVisualTargets.AllRooms:
						// With maxGeneratorsPerGroup 5, a world visual covers rooms 0 to 4 and a
						// UI visual covers rooms -1 to 4 of the cast environment.
						for (int roomIndex = lowestRoomIndex; roomIndex < maxGeneratorsPerGroup; roomIndex++)
						{
							tempSpellLocation.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, roomIndex));
						}
						break;
					case SpellVisualTargets.AllDojosAllRooms:
					{
						int generatorGroupsUnlocked = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorGroupsUnlocked;
						int generatorsUnlocked = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorsUnlocked;
						// World visuals are capped at generatorsUnlocked plus
						// generatorGroupsUnlocked locations, and UI visuals at generatorsUnlocked.
						// For example, with 2 groups, 7 generators and 5 rooms per group, world
						// gets all 5 rooms of group 0 and rooms 0 to 3 of group 1, which is 9. UI
						// gets rooms -1 to 4 of group 0 and only room -1 of group 1, which is 7.
						int worldLocationLimit = generatorsUnlocked + generatorGroupsUnlocked;
						int locationsAdded = 0;
						for (int groupIndex = 0; groupIndex < generatorGroupsUnlocked; groupIndex++)
						{
							for (int roomIndex = lowestRoomIndex; roomIndex < maxGeneratorsPerGroup; roomIndex++)
							{
								if (spellVisualTemplateData.UI)
								{
									if (generatorsUnlocked > locationsAdded)
									{
										tempSpellLocation.Add(FloorSpellLocations.GetLocation(groupIndex, roomIndex));
										locationsAdded++;
									}
								}
								else if (worldLocationLimit > locationsAdded)
								{
									tempSpellLocation.Add(FloorSpellLocations.GetLocation(groupIndex, roomIndex));
									locationsAdded++;
								}
							}
						}
						break;
					}
					}
					for (int j = 0; j < tempSpellLocation.Count; j++)
					{
						ISpellLocation spellLocation = tempSpellLocation[j];
						// Null entries are skipped, so a location that could not be resolved
						// produces no visual.
						if (spellLocation == null)
						{
							continue;
						}
						SpellVisual spellVisual = CreateSpellVisual(spellVisualTemplateData, spellLocation);
						// CreateSpellVisual returns null when the environment is not ready, and
						// then nothing is started or recorded.
						if (!(spellVisual == null))
						{
							// Mirrors the visual horizontally for Raider casters. Otherwise the
							// scale is reset to one explicitly.
							if (spellVisualTemplateData.CanBeFlipped && ongoingEffect.Caster is Raider)
							{
								spellVisual.transform.localScale = new Vector3(-1f, 1f, 1f);
							}
							else
							{
								spellVisual.transform.localScale = Vector3.one;
							}
							spellVisual.Begin(spellLocation, spellVisualTemplateData.UI, text);
							// The sound plays at the visual's position once Begin has run.
							ManagerCollection.Get<SoundManager>().Play3DSoundType(spellVisualTemplateData.SpellCastSound, spellVisual.transform.position, false, false);
							// Each visual goes into exactly one dictionary, so End works only for
							// effects with a positive Id, and EndVisualsForCaster only for those
							// without one.
							if (ongoingEffect.Id > 0L)
							{
								AddToDictionary(m_spawnedVisualsByEffect, ongoingEffect.Id, spellVisualTemplateData, spellVisual);
							}
							else
							{
								AddToDictionary(m_spawnedVisualsByCaster, ongoingEffect.Caster, spellVisualTemplateData, spellVisual);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// UI visuals sit at the origin of the floor's room UI container. World visuals sit between the
	/// floor's raid start and end locators, at the fraction RoomPosition. For example, 0.5 places
	/// one midway, and Vector3.Lerp clamps values outside 0 to 1 to the locators.
	/// </summary>
	private SpellVisual CreateSpellVisual(SpellVisualTemplateData data, ISpellLocation location)
	{
		if (SingletonInstance<EnvironmentManager>.Instance == null || !EnvironmentManager.IsInitialised)
		{
			return null;
		}
		IFloor floor = EnvironmentManager.GetFloor(location.RoomIndex);
		Transform parent;
		Vector3 localPosition;
		if (data.UI)
		{
			parent = floor.RoomUIContainer;
			localPosition = Vector3.zero;
		}
		else
		{
			Vector3 startPosition = floor.RaidLocators.StartLocator.localPosition;
			Vector3 endPosition = floor.RaidLocators.EndLocator.localPosition;
			parent = floor.RaidLocators.transform;
			localPosition = Vector3.Lerp(startPosition, endPosition, location.RoomPosition);
		}
		SpellVisual spellVisual = Object.Instantiate(data.Template);
		// Passing false keeps the prefab's local transform, so the position set next is relative
		// to the new parent.
		spellVisual.transform.SetParent(parent, false);
		spellVisual.transform.localPosition = localPosition;
		return spellVisual;
	}

	public Sprite GetSpellIcon(string spellId)
	{
		// Uses only the given id, with no fallback, and returns null when no definition exists.
		SpellVisualsData spellVisualsData = m_spellVisualsData.GetDefinitionByStringId(spellId, false);
		if (spellVisualsData != null)
		{
			return spellVisualsData.SpellIcon;
		}
		return null;
	}
}
