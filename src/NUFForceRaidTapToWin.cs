/*
 * Tutorial step that makes the player win a raid by tapping. PermaStun runs alongside the main
 * routine: once the raid is raiding, it stuns each frame every alive raider in the target room at
 * or past the given position, and stacks the stunned raiders. The main routine waits until no
 * popup or section is shown and the raid is raiding. It then pops stunned raiders and guides the
 * player to kill each one in turn. When no raiders are left alive, it ends every stun effect it
 * created.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class NUFForceRaidTapToWin : TutorialCoroutineAction
{
  private float m_roomLocation;
  private NonCharacterCaster caster = new NonCharacterCaster();
  private List<OngoingEffect> m_ongoingEffects = new List<OngoingEffect>();
  private Stack<Raider> m_stunnedRaiders = new Stack<Raider>();

  private int m_environmentIndex = -1;
  private int m_roomIndex = -1;

  public NUFForceRaidTapToWin(int environmentIndex, int roomIndex, float roomPosition)
  {
    m_environmentIndex = environmentIndex;
    m_roomIndex = roomIndex;
    m_roomLocation = roomPosition;
  }

  protected override IEnumerator PerformRoutine()
  {
    // Started as its own coroutine, so stunning goes on every frame while the main routine waits.
    ManagerCollection.Get<TutorialManager>().StartCoroutine(PermaStun());

    yield return new WaitUntil(() => ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType == PopupType.None);

    Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(m_environmentIndex);
    yield return new WaitUntil(() => raid.CurrentState == Raid.State.Raiding);

    // A popped raider that is already dead is skipped; a frame is yielded only when there is
    // nothing to kill.
    while(raid.RaidingParty.AliveRaiders.Count > 0)
    {
      if(m_stunnedRaiders.Count > 0)
      {
        // The stack hands out the most recently stunned raider first.
        Raider raider = m_stunnedRaiders.Pop();
        if(raider.IsAlive())
        {
          yield return ManagerCollection.Get<TutorialManager>().StartCoroutine(ForceKillRaider(raider));
          continue;
        }
      }

      yield return 0;
    }

    // The stun effects never expire on their own, so they are ended here once the raid has no
    // alive raiders.
    for (int i = 0; i < m_ongoingEffects.Count; i++)
    {
      m_ongoingEffects[i].Terminate();
    }

    m_ongoingEffects.Clear();
  }

  /// <summary>
  /// Moves the view to the raider's room and waits for the lerp to finish plus one frame. It then
  /// darkens the room, points at its hit area and limits input to it until the raider dies, and
  /// undoes all three afterwards.
  /// </summary>
  private IEnumerator ForceKillRaider(Raider raider)
  {
    EnvironmentManager.Instance.LerpToRoom(raider.RoomIndex);

    yield return new WaitUntil(() => !EnvironmentManager.Instance.IsLerping);
    yield return 0;

    TutorialViewController view = ManagerCollection.Get<TutorialManager>().ViewController;

    view.Darkenate("room_" + raider.RoomIndex);
    view.Finger(FingerDirection.PointDown, "room_hit_area_" + raider.RoomIndex);
    view.OverrideInteraction("room_hit_area_" + raider.RoomIndex);

    yield return new WaitUntil(() => !raider.IsAlive());

    view.HideFinger();
    view.HideDarkenator();
    view.ResetOverrides();
  }

  private IEnumerator PermaStun()
  {
    Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(m_environmentIndex);

    yield return new WaitUntil(() => raid.CurrentState == Raid.State.Raiding);
    bool allStunned = false;

    while (!allStunned)
    {
      var party = raid.RaidingParty;
      int stunCount = 0;
      int totalCount = 0;
      // Every frame all alive raiders are counted again. Raiders that are already stunned count as
      // stunned, and raiders outside the room or short of the position are left alone, so the loop
      // keeps going until they walk in.
      for (int i = 0; i < party.AliveRaiders.Count; i++)
      {
        totalCount++;
        var raider = party.AliveRaiders[i];
        if (raider.DetermineIfStunned())
        {
          stunCount++;
          continue;
        }
        
        if (raider.RoomIndex == m_roomIndex && raider.RoomPosition >= m_roomLocation)
        {
          StunRaider(raider);
          m_stunnedRaiders.Push(raider);
          stunCount++;
        }
      }

      // With no alive raiders both counts are 0, so the loop also ends.
      allStunned = stunCount == totalCount;
      yield return 0;
    }
  }

  private void StunRaider(Raider raider)
  {
    // Duration int.MaxValue keeps the stun in place. The effect is registered on the raider and on
    // the effect manager, and is kept in m_ongoingEffects so it can be ended later.
    OngoingEffect effect = new OngoingEffect
    {
      Id = ManagerCollection.Get<CharacterEffectManager>().TakeNextOngoingEffectId(),
      DurationSeconds = int.MaxValue,
      ElapsedTime = 0,
      CastEnvironmentIndex = raider.EnvironmentIndex,
      CastRoomIndex = raider.RoomIndex,
      CastPosition = raider.RoomPosition,
      Caster = caster,
      Definition = new SpellEffectDefinition(),
      InitialTarget = raider,
      SpellDefinition = new SpellDefinition(),
      IsStun = true
    };

    raider.AddOngoingEffect(effect);
    ManagerCollection.Get<CharacterEffectManager>().AddOngoingEffect(effect);
    m_ongoingEffects.Add(effect);
  }
}
