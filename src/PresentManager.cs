/*
 * Runs the courier presents: each UpdateTime ticks the factory, spawns a basic courier or a batch
 * of IVI couriers when the factory allows, updates live presents and removes finished ones, then
 * ticks the spell controller. Basic couriers are tracked in m_allPresents and per environment in
 * m_presentsLookup, IVI couriers in m_allPresents and m_iviPresents, and removal clears all of
 * them. Couriers are shown only in the current environment while the player is in their own
 * dungeon outside PvP defence setup; environment, PvP state and raid events re-run that check.
 * Tapping an IVI courier rolls two spell choices for a popup, and StartSpell starts the chosen one
 * and queues a save.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Clicker.Core;

public class PresentManager : MonoBehaviour, IInitialised, IUpdatable, IDataLoadable, IProfileDelegate
{
    [SerializeField] private PresentFactory m_presentFactory;

    private PresentDefinition m_randomIVIOne;
    private PresentDefinition m_randomIVITwo;
    private PresentSpells m_spells;
    /// <summary>
    /// Basic couriers keyed by environment index; IVI couriers are never added here.
    /// </summary>
    private Dictionary<int, List<BasePresent>> m_presentsLookup = new Dictionary<int, List<BasePresent>>();
    private List<BasePresent> m_allPresents     = new List<BasePresent>();
    /// <summary>
    /// Filled by the factory's CreateIVIPresents; these presents are also added to m_allPresents so
    /// UpdateTime ticks and removes them.
    /// </summary>
    private List<BasePresent> m_iviPresents     = new List<BasePresent>();
    private PVPAttackRaidManager pvpAttackMgr;
    private bool isPvp;
    /// <summary>
    /// These events start with an empty handler so they can be raised without a null check;
    /// OnCourierAdded and OnCourierTapped have none and are checked before raising.
    /// </summary>
    public event System.Action OnIVISpellStart = () =>{};
    public event System.Action OnIVISpellEnded = () =>{};
    public event System.Action<BasePresent> OnIVIDeliveryStarted = (BasePresent __obj) =>{};
    public event System.Action OnIVIDeliveryEnded = () =>{};

    public event System.Action OnCourierAdded;
    public event System.Action<BasePresent> OnCourierTapped;

    public PresentDefinition IVIChoiceOne
    {
        get { return m_randomIVIOne; }
    }
    public PresentDefinition IVIChoiceTwo
    {
        get { return m_randomIVITwo; }
    }
    public PresentSpells SpellController
    {
        get { return m_spells; }
    }
    public PresentDatabase PresentDatabase
    {
        get { return m_presentFactory.PresentDatabase; }
    }
    public List<BasePresent> AllPresents
    {
        get { return m_allPresents; }
    }

    void Awake()
    {
        m_spells = new PresentSpells();
        m_spells.OnSpellStarted += IVISpellStarted;
        m_spells.OnSpellEnded += IVISpellEnded;
    }

    System.Collections.IEnumerator Start()
    {
        // Waits a frame at a time until EnvironmentManager exists before subscribing; of the other
        // managers, only PVPAttackRaidManager is checked for null.
        yield return new WaitWhile(() => (EnvironmentManager.Instance == null));

        EnvironmentManager.Instance.OnEnvironmentIndexChanged += EnvironmentChanged;
        ManagerCollection.Get<RaidManager>().OnRaidStarted += RaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidEnded += RaidEnded;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;
        ManagerCollection.Get<OnlineServiceManager>().OnInternetStateChanged += InternetStatusChanged;
        pvpAttackMgr = ManagerCollection.Get<PVPAttackRaidManager>();
        if (pvpAttackMgr != null)
		{
				pvpAttackMgr.StateChanged += StateChanged;
		}
    }

    public void Initialise()
    {
        m_presentFactory.Initialise();
    }

    public void Shutdown()
    {
        m_presentFactory.Shutdown();
    }

    public void UpdateTime(double deltaTime)
    {
        m_presentFactory.UpdateDelta(deltaTime);

        List<ISpell> activeSpells = ManagerCollection.Get<PresentManager>().SpellController.ActiveSpells;

        // A basic spawn takes priority; IVI couriers spawn only in a tick with no basic spawn and
        // no active spell.
        if (m_presentFactory.CanSpawnBasicPresent)
        {
            SpawnBasicPresent();
        }
        else if (m_presentFactory.CanSpawnIVIPresent
            && activeSpells.Count == 0)
        {
            SpawnIVIPresents();
        }

        // Runs backwards so RemoveAt does not skip the next present. A finished present is
        // destroyed by the factory, then removed from the main list, its environment list and the
        // IVI list.
        for (int index = m_allPresents.Count - 1; index >= 0; --index)
        {
            BasePresent present = m_allPresents[index];
            if(!present.IsFinished)
            {
                present.UpdateTime(deltaTime);
            }
            else
            {
                m_presentFactory.DestroyPresent(present);
                m_allPresents.RemoveAt(index);

                if (m_presentsLookup.ContainsKey(present.EnvironmentIndex))
                {
                    m_presentsLookup[present.EnvironmentIndex].Remove(present);
                }

                if (m_iviPresents.Contains(present))
                {
                    m_iviPresents.Remove(present);
                }
            }
        }

        m_spells.UpdateTime(deltaTime);

    }

    public void AddTime(double deltaTime)
    {
        // Only spells receive added time; the factory and presents do not.
        m_spells.AddTime(deltaTime);
    }

    #region IProfile
    public string Id { get { return this.GetType().Name; } }

    public void SaveProfile()
    {
        m_presentFactory.SaveProfile();
        m_spells.SaveProfile();
    }

    public void LoadProfile()
    {
        m_presentFactory.LoadProfile();
        m_spells.LoadProfile();
    }

    public void PostLoadProfile()
    {
        m_presentFactory.PostLoadProfile();
        m_spells.PostLoadProfile();
    }
    #endregion

    #region IDataLoadable
    public void LoadData(IDataLoader loader)
    {
        m_presentFactory.LoadData(loader);
    }
    #endregion

    #region Presents
    public void SpawnBasicPresent()
    {
        if (!CanSpawnCouriersHere())
            return;

        // Steps down to the highest group whose first generator is bought; for example 5 unlocked
        // with group 4 unbought and group 3 bought leaves 4, so the random group is 0 to 3.
        int groupCount = ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked;

        while (groupCount > 0 && !ManagerCollection.Get<CurrencyGeneratorManager>().GetGenerator(groupCount - 1, 0).IsPurchased)
        {
            groupCount--;
        }

        if (groupCount <= 0)
            return;

        int randomGroup = UnityEngine.Random.Range(0, groupCount);

        // If the picked environment is being raided, nothing spawns this tick and no other group
        // is tried.
        if (ManagerCollection.Get<RaidManager>().EnvironmentIsBeingRaided(randomGroup))
            return;

        BasePresent present = m_presentFactory.CreateBasicPresent(randomGroup);

        RefreshCourierVisiblity(present);

        AddPresent(present);
    }

    public void SpawnIVIPresents(bool forceMove = false)
    {
        if (!CanSpawnCouriersHere())
            return;

        // Impressions, visibility and the start event follow only when CreateIVIPresents reports a
        // delivery.
        if(m_presentFactory.CreateIVIPresents(m_iviPresents, forceMove))
        {
            CTAAnalyticGenerator.SendCourierEvent(CTAAnalyticGenerator.CountType.Impression);

            BasePresent firstInactivePresent = null;

            for(int i = 0; i < m_iviPresents.Count; ++i)
            {
                BasePresent present = m_iviPresents[i];
                // try to get a visible courier, but if there isn't one then just keep track of the first one created here
                if(present.EnvironmentIndex == EnvironmentManager.CurrentEnvironmentIndex || firstInactivePresent == null)
                {
                    // The first present is always taken, and any later one in the current
                    // environment replaces it, so the last present here wins, else the first in
                    // the list.
                    firstInactivePresent = present;
                }

                if(RefreshCourierVisiblity(present))
                {
                    // The entrance sound plays once per courier that ends up visible.
                    ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Presents_Courier_Entrance);
                }

                if (m_allPresents.IndexOf(present) == -1)
                {
                    m_allPresents.Add(present);
                }
            }

            // The present passed is null only when m_iviPresents is empty.
            OnIVIDeliveryStarted(firstInactivePresent);
        }
    }

    /// <summary>
    /// Returns the first IVI present that exists and has not finished, or null.
    /// </summary>
    public BasePresent GetActiveIVIPresent()
    {
        for(int index = 0; index < m_iviPresents.Count; ++index)
        {
            BasePresent present = m_iviPresents[index];
            if(present != null && !present.IsFinished)
            {
                return present;
            }
        }
        return null;
    }

    /// <summary>
    /// Used for basic couriers only; it also indexes the present by its environment.
    /// </summary>
    void AddPresent(BasePresent present)
    {
        m_allPresents.Add(present);
        if (!m_presentsLookup.ContainsKey(present.EnvironmentIndex))
        {
            m_presentsLookup.Add(present.EnvironmentIndex, new List<BasePresent>());
        }
        m_presentsLookup[present.EnvironmentIndex].Add(present);

        if(OnCourierAdded != null)
        {
            OnCourierAdded();
        }
    }

    public void EnvironmentChanged()
    {
        RefreshAllCouriersVisibility();
    }


		/// <summary>
		/// Re-runs the visibility check on every PvP attack state change, whatever the state.
		/// </summary>
		public void StateChanged(PVPAttackRaidManager.State state)
		{
			EnvironmentChanged();
		}
		
    /// <summary>
    /// Sends away, without rushing, only presents in the list whose type is Ivi, and raises
    /// OnIVIDeliveryEnded even when the list is empty.
    /// </summary>
    public void FinishAllIVICouriers()
    {
        for (int index = 0; index < m_iviPresents.Count; ++index)
        {
            if(m_iviPresents[index].Definition.PresentType == PresentDefinition.Type.Ivi)
                m_iviPresents[index].StartEscaping(false);
        }

        OnIVIDeliveryEnded();
    }

    public void FinishStandaredCouriers()
    {
        for (int index = 0; index < m_allPresents.Count; ++index)
        {
            if (m_allPresents[index].Definition.PresentType == PresentDefinition.Type.Basic)
                m_allPresents[index].StartEscaping(false);
        }
    }
		
		/// <summary>
		/// On prestige, basic couriers are sent away first, then IVI ones.
		/// </summary>
		public void OnPrestige()
		{
				 FinishStandaredCouriers();
				 FinishAllIVICouriers();
		}

    public void UserWatchedIVI()
    {
        m_presentFactory.OnIVIWatched();
    }

    public void IVICourierTapped()
    {
        // Ignored while any spell is active. The two rolled definitions are read by the popup
        // through IVIChoiceOne and IVIChoiceTwo.
        if (m_spells.ActiveSpells.Count > 0)
            return;

        m_randomIVIOne = m_presentFactory.RandomDefinition(PresentDefinition.Type.Ivi);
        m_randomIVITwo = m_presentFactory.RandomDefinition(PresentDefinition.Type.Ivi, 2, m_randomIVIOne);


        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.CourierIVI);
    }
    #endregion

    #region Spells
    public void StartSpell(SpellDefinition spell)
    {
        // The start event and profile save happen only when AddSpell accepts the spell.
        if (m_spells.AddSpell(spell))
        {
            OnIVISpellStart();
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

		public void RaidStarted(Raid raid)
		{
			// PvP raids leave couriers alone; for other raids every courier in the raided
			// environment, basic or IVI, is forced to rush away.
			if(raid.IsPvP())
			{
				return;
			}

			int index = raid.Environment.Index;
			if (m_presentsLookup.ContainsKey(index))
			{
				List<BasePresent> presents = m_presentsLookup[index];
				for (int i = 0; i < presents.Count; i++)
				{
					presents[i].StartEscaping(true); // Force the rush
				}
			}

			for (int i = m_iviPresents.Count - 1; i >= 0; --i)
			{
				if(m_iviPresents[i].EnvironmentIndex == index)
				{
					m_iviPresents[i].StartEscaping(true); // Force the rush
				}
			}
		}

		public void RaidEnded(Raid raid)
		{

			// Only a PvP raid's end refreshes visibility; other raids end with no action here.
			if(raid.IsPvP())
			{
				RefreshAllCouriersVisibility();
			}
			
			
			
		}
    #endregion

    public void RefreshAllCouriersVisibility()
    {
        // Walks basic couriers only for indices below the unlocked group count, so a lookup entry
        // at a higher index is skipped, then walks every IVI courier.
        int count = ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked;
        for (int index = 0; index < count; ++index)
        {
            if (!m_presentsLookup.ContainsKey(index))
            {
                continue;
            }
            List<BasePresent> presents = m_presentsLookup[index];
            for (int i = 0; i < presents.Count; i++ )
            {
                RefreshCourierVisiblity(presents[i]);
            }
        }

        for (int i = 0; i < m_iviPresents.Count; ++i )
        {
            RefreshCourierVisiblity(m_iviPresents[i]);
        }
    }

    /// <summary>
    /// Shows the present only when couriers are allowed here and it belongs to the current
    /// environment, and returns that result so SpawnIVIPresents can play the entrance sound.
    /// </summary>
    public bool RefreshCourierVisiblity(BasePresent present)
    {
        bool canSeeCouriers = CanSpawnCouriersHere();
        int activeEnv = EnvironmentManager.CurrentEnvironmentIndex;
        bool active = (canSeeCouriers && present.EnvironmentIndex == activeEnv);
        present.ToggleVisiblity(active);
        return active;

    }

    public void InternetStatusChanged(bool isOnline)
    {
        // Going offline sends IVI couriers away; coming back online does nothing here.
        if(isOnline == false)
            FinishAllIVICouriers();
    }

    private void IVISpellStarted()
    {
        OnIVISpellStart();
    }

    private void IVISpellEnded()
    {
        // Like StartSpell, a spell ending queues a profile save.
        OnIVISpellEnded();
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }
    
    /// <summary>
    /// Returns true after passing the tap to the first active, untapped courier with enabled bounds
    /// that contain the tap point; false otherwise.
    /// </summary>
    public bool PresentAreaTapped(Vector3 tappedScreenPosition)
    {
        int envIndex = EnvironmentManager.CurrentEnvironmentIndex;
        // Early out only when this environment has no basic couriers and no IVI courier is in
        // this environment.
        if(!m_presentsLookup.ContainsKey(envIndex) && !m_iviPresents.Exists(p => p.EnvironmentIndex == envIndex))
            return false;

        // Kept as the tap point if the ray misses the plane.
        Vector3 position = transform.position;
        Camera cam = Cameras.Instance.EnvironmentCamera;
        // Make sure we get valid z distance
        tappedScreenPosition = new Vector3(tappedScreenPosition.x, tappedScreenPosition.y,cam.nearClipPlane);
        Ray ray = cam.ScreenPointToRay(tappedScreenPosition);

        // The plane faces against EnvironmentPresent's forward and passes through its position, so
        // the screen tap is projected onto that object's plane in world space.
        var plane = new Plane(-(EnvironmentManager.EnvironmentPresent).transform.forward, (EnvironmentManager.EnvironmentPresent).transform.position);
        float distance;

        if(plane.Raycast(ray, out distance))
        {
            position = ray.GetPoint(distance);
        }

        // Basic couriers come first, then IVI ones in this environment; this order decides which
        // courier is hit when bounds overlap.
        List<BasePresent> envPresents = new List<BasePresent>(6);
        if(m_presentsLookup.ContainsKey(envIndex))
        {
            envPresents.AddRange(m_presentsLookup[envIndex]);
        }
        for(int i = 0; i < m_iviPresents.Count; ++i)
        {
            if(m_iviPresents[i].EnvironmentIndex == envIndex)
            {
                envPresents.Add(m_iviPresents[i]);
            }
        }

        for (int i = 0; i < envPresents.Count; i++)
        {
            BasePresent present = envPresents[i];
            if (!present.gameObject.activeInHierarchy)
                continue;

            if (present.Tapped)
                continue;

            if (present.CharacterBounds == null || !present.CharacterBounds.enabled)
                continue;

            Bounds b = present.CharacterBounds.GetBounds();
            // Setting z to the bounds' minimum makes the containment test depend only on x and y.
            position.z=  b.min.z;

            if (b.Contains(position))
            {
                present.PresentTapped();

                if (OnCourierTapped != null) OnCourierTapped(present);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only in the player's own dungeon outside PvP defence setup; spawning and visibility
    /// both depend on it.
    /// </summary>
    private bool CanSpawnCouriersHere()
    {
        return EnvironmentManager.IsInOwnDungeon && !ManagerCollection.Get<CharacterManager>().InPvPDefenseSetup;
    }
}
