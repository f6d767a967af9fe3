/*
 * Spawns pooled floating damage numbers, choosing a template by damage type, and returns them to
 * the pool when they finish, when the environment index changes or when a raid cleans up. Awake
 * hooks each newly instantiated pool object's OnFinished, so a finished number despawns itself.
 * The environment and raid handlers are attached on the first SpawnNumbers call and detached in
 * Shutdown, with m_eventHandlersAttached recording which state holds.
 */
using UnityEngine;
using System;

namespace DamageNumberUI {
    public class DamageNumbersManager : MonoBehaviour, IInitialised {
        #region Structure
        [SerializeField] private DamageNumbers m_tapTemplate;
        [SerializeField] private DamageNumbers m_tapBuffedTemplate;
        [SerializeField] private DamageNumbers m_raiderTemplate;
        [SerializeField] private DamageNumbers m_defenderTemplate;
        [SerializeField] private DamageNumbers m_healTemplate;
        [SerializeField] private DamageNumbers m_spellTemplate;
        [SerializeField] private DamageNumbers m_spell2Template;
        [SerializeField] private DamageNumberPool m_pool;
        #endregion

        #region Fields
        /// <summary>
        /// True once SpawnNumbers has subscribed to EnvironmentManager and RaidManager; it prevents
        /// a second subscription and tells Shutdown whether there is anything to remove.
        /// </summary>
        private bool m_eventHandlersAttached;
        #endregion
        #region Mono
        void Awake() {
            // Hooks OnFinished once per instantiated object rather than per spawn, so respawning a
            // pooled object adds no handler here.
            m_pool.OnInstantiateNew += OnInstantiateNew;
        }
        #endregion

        #region IInitialised
        public void Initialise() {
            // Only resets the flag; handlers are removed in Shutdown, not here.
            m_eventHandlersAttached = false;
        }

        public void Shutdown() {
            if(m_eventHandlersAttached) {
                m_eventHandlersAttached = false;
                // Each source is checked before unsubscribing, so Shutdown still runs when those
                // managers are already gone.
                if(EnvironmentManager.Instance != null) {
                    EnvironmentManager.Instance.OnEnvironmentIndexChanged -= DestroyAllNumbers;
                }
                if(ManagerCollection.Get<RaidManager>() != null) {
                    ManagerCollection.Get<RaidManager>().OnRaidCleanUp -= HandleRaidCleanUp;
                }
            }
        }
        #endregion
        #region Public
        public void DestroyAllNumbers() {
            m_pool.DespawnAll();
        }

        private void HandleRaidCleanUp(Raid raid) {
            DestroyAllNumbers();
        }

        private void OnInstantiateNew(DamageNumbers numbers) {
            numbers.OnFinished += DamageNumberFinished;
        }

        private void DamageNumberFinished(DamageNumbers numbers) {
            m_pool.Despawn(numbers);
        }

        public DamageNumbers SpawnNumbers(DamageInfo damageInfo, Transform parent, Vector3 position)
        {
            // Subscribing here rather than in Initialise requires EnvironmentManager.Instance and
            // RaidManager to exist by the first spawn.
            if(!m_eventHandlersAttached) {
                m_eventHandlersAttached = true;
                EnvironmentManager.Instance.OnEnvironmentIndexChanged += DestroyAllNumbers;
                ManagerCollection.Get<RaidManager>().OnRaidCleanUp += HandleRaidCleanUp;
            }

            DamageNumbers template = GetTemplate(damageInfo.Type);

            // Types with no template, such as None or any unmapped value, spawn nothing and return
            // null.
            if(template == null)
                return null;

            DamageNumbers spawnedNumbers = m_pool.Spawn(template, parent);

            spawnedNumbers.transform.position = position;
            spawnedNumbers.Initialize(damageInfo.Amount);
            spawnedNumbers.StartAnimating();

            return spawnedNumbers;
        }

        /// <summary>
        /// Spell and Curse share the spell template.
        /// </summary>
        private DamageNumbers GetTemplate(DamageType type) {
            switch(type) {
                case DamageType.Tap:
                    return m_tapTemplate;
                case DamageType.TapBuffed:
                    return m_tapBuffedTemplate;
                case DamageType.Raider:
                    return m_raiderTemplate;
                case DamageType.Defender:
                    return m_defenderTemplate;
                case DamageType.Heal:
                    return m_healTemplate;
                case DamageType.Spell:
                case DamageType.Curse:
                    return m_spellTemplate;
                case DamageType.None:
                default:
                    return null;
            }
        }
        #endregion
    }
}
