/*
 * Builds one Artifact per loaded definition, sorts the player's artifacts into owned and not-owned
 * lists, and keeps a separate list of opponent artifacts rebuilt from a remote user state.
 * LoadData must run before LoadProfile, because LoadProfile sorts the artifacts that LoadData
 * creates, and LoadRemoteDungeon looks up definitions in the database that LoadData loads.
 * Purchases and upgrades first spend prestige currency from the profile wallet, then change the
 * artifact, save it, flush the save queue and notify missions and tracking. Time updates and
 * power-level sums cover only the owned and opponent lists, never the not-owned one.
 */
using System.Collections.Generic;
using UnityEngine;
using Clicker.Core;

public class ArtifactManager : MonoBehaviour, IUpdatable, IProfileDelegate, IDataLoadable
{
    public ArtifactStoreDatabase ArtifactPrices { get { return m_store; } }
    public List<Artifact> Artifacts                   { get { return m_artifacts; } }
    public List<Artifact> OwnedArtifacts              { get { return m_ownedArtifacts; } }
    public List<Artifact> NotOwnedArtifacts           { get { return m_notOwnedArtifacts; } }
    public List<Artifact> OpponentArtifacts           { get { return m_opponentArtifacts; } }
    /// <summary>
    /// Counts store entries, not the built artifacts, so it can differ from Artifacts.Count if the
    /// two databases differ in size.
    /// </summary>
    public int TotalArtifactCount                       { get { return ArtifactPrices.Count; } }
    public Artifact MostRecentPurchase                  { get { return m_mostRecentPurchase; } }
    /// <summary>
    /// Price depends only on how many artifacts are owned, not on which one is bought: owning 3
    /// reads store entry 3's UnlockCost, and once the owned count reaches the store count the cost
    /// is 0.
    /// </summary>
    public int NextArtifactCost                         { get { return  OwnedArtifacts.Count < ArtifactPrices.Count ? ArtifactPrices[OwnedArtifacts.Count].UnlockCost : 0; } }

    private ArtifactStoreDatabase m_store;
    private ArtifactDatabase m_artifactsDatabase;
    private Artifact m_mostRecentPurchase;
    private List<Artifact> m_artifacts = new List<Artifact>();
    private List<Artifact> m_notOwnedArtifacts = new List<Artifact>();
    private List<Artifact> m_ownedArtifacts = new List<Artifact>();
    private List<Artifact> m_opponentArtifacts = new List<Artifact>();
    /// <summary>
    /// Buffer that SaveUserState refills and hands out on every call.
    /// </summary>
    private List<AppServer.Relic> m_userStateResult;

    /// <summary>
    /// Sums the Level of owned artifacts only; with nothing owned the result is 0.
    /// </summary>
    public uint TotalArtifactsLevel()
    {
        uint level = 0;
        for (int i = 0; i < m_ownedArtifacts.Count; i++)
        {
            level += (uint)m_ownedArtifacts[i].Level;            
        }
        return level;
    }

    /// <summary>
    /// Linear search over every built artifact by definition ID; returns null when no ID matches,
    /// including before LoadData has run.
    /// </summary>
    public Artifact GetArtifactByID(string id)
    {
        for (int i = 0; i < m_artifacts.Count; i++)
        {
            if (m_artifacts[i].Definition.ID == id)
            {
                return m_artifacts[i];
            }
        }
        return null;
    }

    public float CalculateRelicPowerLevel()
    {
        return CalculateRelicPowerLevel(m_ownedArtifacts);
    }

    public float CalculateOpponentRelicPowerLevel()
    {
        return CalculateRelicPowerLevel(m_opponentArtifacts);
    }

    /// <summary>
    /// Shared by the player and opponent overloads; an empty list sums to 0.
    /// </summary>
    private float CalculateRelicPowerLevel(List<Artifact> relics)
    {
        float level = 0;
        for (int i = 0; i < relics.Count; i++)
        {   
            level += relics[i].DeterminePowerLevel();
        }
        return level;
    }

#region IUpdatable implementation
    /// <summary>
    /// Not-owned artifacts get no time, so only owned and opponent artifacts advance.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        for (int i = 0; i < m_ownedArtifacts.Count; i++)
        {
            m_ownedArtifacts[i].UpdateTime(deltaTime);
        }

        for (int i = 0; i < m_opponentArtifacts.Count; i++)
        {
            m_opponentArtifacts[i].UpdateTime(deltaTime);
        }
    }

    public void AddTime(double deltaTime)
    {
    }
#endregion

#region IDataLoadable implementation
    public void LoadData(IDataLoader loader)
    {
        // Owned and not-owned lists are emptied because the Artifact objects they point to are
        // about to be discarded; LoadProfile refills them.
        m_ownedArtifacts.Clear();
        m_notOwnedArtifacts.Clear();
        SpellDatabase spellDB = ManagerCollection.Get<CharacterManager>().SpellDatabase;
        SpellEffectDatabase spellEffectDB = ManagerCollection.Get<CharacterManager>().SpellEffectDatabase;
        ArtifactVisualDatabase visuals = loader.Load<ArtifactVisualDatabase>("Data/ArtifactVisualDatabase");
        // Effects of the old artifacts are stopped before the list is cleared, since no reference
        // to them remains afterwards.
        for (int i = 0; i < m_artifacts.Count; i++)
        {
            m_artifacts[i].StopAllEffects();
        }
        m_artifacts.Clear();
        m_artifactsDatabase = loader.Load<ArtifactDatabase>("Data/ArtifactDatabase");

        for (int i = 0; i < m_artifactsDatabase.Count; i++)
        {
            // One artifact per definition, in database order, all sharing the spell, effect and
            // visual databases.
            Artifact artifact = new Artifact(m_artifactsDatabase[i], spellDB, spellEffectDB, visuals);
            m_artifacts.Add(artifact);
        }

        m_store = loader.Load<ArtifactStoreDatabase>("Data/ArtifactStoreDatabase");
    }
#endregion
    
    /// <summary>
    /// Rebuilds the opponent list from userState.rel; on the first relic whose id has no definition
    /// it returns false at once, leaving the opponent list holding only the relics built before it.
    /// </summary>
    public bool LoadRemoteDungeon(AppServer.UserState userState)
    {
        SpellDatabase spellDB = ManagerCollection.Get<CharacterManager>().SpellDatabase;
        SpellEffectDatabase spellEffectDB = ManagerCollection.Get<CharacterManager>().SpellEffectDatabase;
        int userLevel = userState.level;

        m_opponentArtifacts.Clear();
        for (int i = 0; i < userState.rel.Count; i++)
        {
            AppServer.Relic relic = userState.rel[i];
            string relicId = relic.id;
            ArtifactDefinition definition = m_artifactsDatabase.GetDefinitionByStringId(relicId, true);
            if (definition != null)
            {
                // Opponent artifacts get no visual database, unlike the player's artifacts built
                // in LoadData.
                var opponentArtifact = new Artifact(definition, spellDB, spellEffectDB, null);
                opponentArtifact.LoadRemoteDungeonState(relic, userLevel);
                m_opponentArtifacts.Add(opponentArtifact);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each opponent artifact is reset before the list is emptied, so the player's own lists are
    /// left untouched.
    /// </summary>
    public void RestoreLocalDungeon()
    {
        for (int i = 0; i < m_opponentArtifacts.Count; i++)
        {
            m_opponentArtifacts[i].ResetArtifact();
        }
        m_opponentArtifacts.Clear();
    }

#region IProfileDelegate implementation
    /// <summary>
    /// Resolves to the class name, so every instance shares the same id.
    /// </summary>
    public string Id { get { return this.GetType().Name; } }

    public void SaveProfile()
    {
        for (int i = 0; i < m_artifacts.Count; i++)
        {
            m_artifacts[i].SaveProfile();
        }
    }

    /// <summary>
    /// Each artifact loads its saved state first, and only then is IsUnlocked read to place it in
    /// the owned or not-owned list.
    /// </summary>
    public void LoadProfile()
    {
        m_ownedArtifacts.Clear();
        m_notOwnedArtifacts.Clear();

        for (int i = 0; i < m_artifacts.Count; i++)
        {
            m_artifacts[i].LoadProfile();

            if (m_artifacts[i].IsUnlocked)
            {
                m_ownedArtifacts.Add(m_artifacts[i]);
            }
            else
            {
                m_notOwnedArtifacts.Add(m_artifacts[i]);
            }
        }
    }

    public void PostLoadProfile()
    {
        for (int i = 0; i < m_artifacts.Count; ++i)
        {
            m_artifacts[i].PostLoadProfile();
        }
    }
#endregion

    /// <summary>
    /// The caller receives the same list object each time, so a later call overwrites what an
    /// earlier caller holds; its capacity comes from the owned count at the first call.
    /// </summary>
    public void SaveUserState(out List<AppServer.Relic> result)
    {
        if (m_userStateResult == null)
        {
            m_userStateResult = new List<AppServer.Relic>(m_ownedArtifacts.Count);
        }
        result = m_userStateResult;
        // Cleared after being handed to result, so result ends up holding only the relics added
        // below.
        m_userStateResult.Clear();

        for (int i = 0; i < m_ownedArtifacts.Count; ++i)
        {
            Artifact artifact = m_ownedArtifacts[i];
            AppServer.Relic r = new AppServer.Relic();
            string artifactID = artifact.Definition.ID;
            r.id = artifactID;
            r.lvl = artifact.Level;
            m_userStateResult.Add(r);
        }
    }

    /// <summary>
    /// Requires an unlocked artifact and charges NextUpgradeCost before LevelArtifact runs; a
    /// failed spend returns false with the artifact unchanged.
    /// </summary>
    public bool UpgradeArtifact(Artifact artifact)
    {
        if (!artifact.IsUnlocked)
        {
            return false;
        }

        if (!Profile.Instance.GetWallet(Currency.PrestigeCurrency).Spend(artifact.NextUpgradeCost, EconomyTracking.Context.Relic_Upgrade))
        {
            return false;
        }

        return LevelArtifact(artifact);
    }

    /// <summary>
    /// Levels without charging; the artifact is saved and the save queue flushed only when LevelUp
    /// succeeds.
    /// </summary>
    public bool LevelArtifact(Artifact artifact)
    {
        bool successfulLevel = artifact.LevelUp();
        if (!successfulLevel)
        {
            return false;
        }

        artifact.SaveProfile();
        ManagerCollection.Get<MissionManager>().Tracker.OnArtifactUpgraded();
        Profile.Instance.ProcessSaveQueueNow();

        // Tracking progress - progression level achieved
        Tracking.TrackProgress(Tracking.ProgressionType.Relics, artifact.Definition.ID, artifact.Level);

        return true;
    }

    /// <summary>
    /// Charges NextArtifactCost, which is set by the owned count rather than by the chosen
    /// artifact, then hands off to UnlockArtifact.
    /// </summary>
    public bool PurchaseArtifact(Artifact artifact)
    {
        if (artifact.IsUnlocked)
        {
            return false;
        }

        if (!Profile.Instance.GetWallet(Currency.PrestigeCurrency).Spend(NextArtifactCost,EconomyTracking.Context.Relic_Purchase))
        {
            return false;
        }

        return UnlockArtifact(artifact);
    }

    /// <summary>
    /// Moves the artifact from not-owned to owned only after Buy succeeds, then saves it and queues
    /// a dungeon submission so the server sees the new relic.
    /// </summary>
    public bool UnlockArtifact(Artifact artifact)
    {
        bool successfulPurchase = artifact.Buy();

        if (!successfulPurchase)
        {
            return false;
        }

        m_ownedArtifacts.Add(artifact);
        m_notOwnedArtifacts.Remove(artifact);

        artifact.SaveProfile();
        ManagerCollection.Get<OnlineServiceManager>().QueueSubmitDungeon();
        ManagerCollection.Get<MissionManager>().Tracker.OnArtifactPurchased();
        Profile.Instance.ProcessSaveQueueNow();

        // Tracking progress - progression level achieved
        Tracking.TrackProgress(Tracking.ProgressionType.Relics, artifact.Definition.ID, artifact.Level);

        return true;
    }

    /// <summary>
    /// An artifact is eligible when the owned count reaches its RelicCountPrerequisite: owning 2,
    /// one needing 3 is skipped and one needing 2 is kept. Returns null when nothing is eligible or
    /// the purchase fails, since MostRecentPurchase is cleared first.
    /// </summary>
    public Artifact PurchaseNewArtifact()
    {
        int ownedCount = m_ownedArtifacts.Count;
        var ownableArtifacts = new List<Artifact>();
        m_mostRecentPurchase = null;
        for (int i = 0; i < m_notOwnedArtifacts.Count; ++i)
        {
            if (ownedCount >= m_notOwnedArtifacts[i].Definition.RelicCountPrerequisite)
            {
                ownableArtifacts.Add(m_notOwnedArtifacts[i]);
            }
        }

        if (ownableArtifacts.Count > 0)
        {
            Artifact randomArtifact = WeightUtil.GetRandom(ownableArtifacts);
            bool isPurchased = PurchaseArtifact(randomArtifact);
            if (isPurchased)
            {
                m_mostRecentPurchase = randomArtifact;
            }
        }

        return m_mostRecentPurchase;
    }

    /// <summary>
    /// Unlocks through UnlockArtifact, which spends no currency.
    /// </summary>
    internal void DEBUG_UnlockAll()
    {
        for (int i = 0; i < Artifacts.Count; i++)
        {
            UnlockArtifact(Artifacts[i]);
        }
    }

    internal void DEBUG_ResetAll()
    {
        // Walks backwards so RemoveAt does not shift entries that are still to be visited.
        for (int i = m_ownedArtifacts.Count - 1; i >= 0 ; i--)
        {
            Artifact artifact = m_ownedArtifacts[i];
            artifact.ResetArtifact();
            m_ownedArtifacts.RemoveAt(i);
            m_notOwnedArtifacts.Add(artifact);
        }
    }


    /// <summary>
    /// Only an unlocked artifact is reset and moved; a locked one is left as it is.
    /// </summary>
    internal void ResetArtifact(Artifact a)
    {
        if (a.IsUnlocked)
        {
            a.ResetArtifact();
            m_ownedArtifacts.Remove(a);
            m_notOwnedArtifacts.Add(a);
        }
    }
}
