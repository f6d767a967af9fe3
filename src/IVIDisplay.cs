/*
 * Shows the supercharger multiplier badge by picking the configured state object whose IVIState
 * matches the raw multiplier, filling in its countdown and multiplier label, and driving animator
 * parameters. Awake caches the SuperChargerManager, OnEnable refreshes and subscribes to
 * multiplier changes, and OnDisable unsubscribes. While a raw multiplier above 1 is shown, Update
 * rewrites the countdown. An animation-complete callback resets the state objects after a
 * charge-down clip, and Show decides whether the content is visible at all.
 */
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

public class IVIDisplay : MonoBehaviour, IAnimationStateCompleteListener
{
    [SerializeField]
    private Transform m_content;

    [SerializeField]
    private DKCButton m_button;

    [SerializeField]
    private Animator m_multiplierAnimator;

    [SerializeField]
    private Animator m_currencyTextAnimator;

    /// <summary>
    /// Values equal the raw multiplier so it can be cast straight to a state; 1 means no boost.
    /// </summary>
    public enum IVIState
    {
        Inactive = 1,
        X2 = 2,
        X3 = 3,
        X4 = 4,
        X5 = 5,
    }

    /// <summary>
    /// IfCTA shows the content only while no boost is running, that is while the raw multiplier is
    /// below 2.
    /// </summary>
    public enum ShowWhen
    {
        Never,
        Always,
        IfCTA,
    }

    [System.Serializable]
    public class IVIDisplayState
    {
        public IVIState State;

        public GameObject Parent;

        public Text TimerText;

        public Text MultiplerText;
    }

    private int m_displayedMultiplier = 1;
    private int m_displayedMultiplierRaw = 1;

    /// <summary>
    /// Hashed once so SetInteger does not hash the name again on each refresh.
    /// </summary>
    private static readonly int s_multiplierAnimationParameter = Animator.StringToHash("multiplier");

    [SerializeField]
    private List<IVIDisplayState> m_iviStates;

    private ShowWhen m_showWhen = ShowWhen.Always;

    private double m_displayedTime = 0;
    private IVIDisplayState m_currentState = null;
    private SuperChargerManager m_superChargerManager = null;

    void Start()
    {
    }

    void Awake()
    {
        m_superChargerManager = ManagerCollection.Get<SuperChargerManager>();
    }

    void OnEnable()
    {
        RefreshIVIUI();
        OnGameAreaUpdated(ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IVIWheel));

        ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated += OnGameAreaUpdated;
        m_superChargerManager.OnMultiplierChanged += RefreshIVIUI;
    }

    void OnDisable()
    {
        ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated -= OnGameAreaUpdated;
        m_superChargerManager.OnMultiplierChanged -= RefreshIVIUI;
    }

    void Update()
    {
        if (m_displayedMultiplierRaw > 1)
        {
            double multiplierTime = m_superChargerManager.MultiplierTimeRemaining;

            // Only rewrites the text when the remaining time has drifted more than one second from
            // what is shown: shown 120 and remaining 118.9 give a gap of 1.1 and a rewrite.
            if (System.Math.Abs(multiplierTime - m_displayedTime) > 1 && m_currentState != null && m_currentState.TimerText != null)
            {
                m_displayedTime = m_superChargerManager.MultiplierTimeRemaining;
                m_currentState.TimerText.SetText(TimeFormatterExtensions.TimeToString(m_displayedTime));
            }
        }
    }

    private void RefreshIVIUI()
    {
        // Nothing changes while the IVI wheel area is unavailable, so the stored multipliers keep
        // their last values.
        if (!ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IVIWheel).IsAvailable)
        {
            return;
        }

        m_displayedMultiplier = m_superChargerManager.MultiplierBonus;
        m_displayedMultiplierRaw = m_superChargerManager.RawMultiplierBonus;

        UpdateVisibility();

        // Uses the effective bonus, while the state selection below uses the raw bonus.
        bool hasActiveBonus = m_displayedMultiplier > 1;

        // A raw value with no matching entry leaves every state object inactive and m_currentState
        // at its previous entry.
        IVIState state = (IVIState)m_displayedMultiplierRaw;

        for (int i = 0; i < m_iviStates.Count; i++)
        {
            if (m_iviStates[i].State == state)
            {
                m_currentState = m_iviStates[i];
                m_currentState.Parent.SetActive(true);
                m_button.SetActiveSelectable(m_iviStates[i].Parent);
                m_multiplierAnimator.SetInteger(s_multiplierAnimationParameter, m_displayedMultiplierRaw);
                if (hasActiveBonus)
                {
                    m_displayedTime = m_superChargerManager.MultiplierTimeRemaining;
                    m_currentState.TimerText.SetText(TimeFormatterExtensions.TimeToString(m_displayedTime));

                    // A bonus of 3 gives the text 3<size=52>x</size>.
                    m_currentState.MultiplerText.SetText(m_displayedMultiplier.ToString() + "<size=52>x</size>");
                }
            } 
            else
            {
                m_iviStates[i].Parent.SetActive(false);
            }
        }

        RefreshSoftCurrencyFX();
    }

    private void OnGameAreaUpdated(IGameAreaState state)
    {
        if (state.GameArea == GameAreas.IVIWheel)
        {
        }
    }

    public void OnSuperChargerClicked()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowOrHidePopup(PopupType.SuperCharger);
    }

    public void Show(bool show)
    {
        Show(show ? ShowWhen.Always : ShowWhen.Never);
    }

    public void Show(ShowWhen when)
    {
        m_showWhen = when;

        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        if (m_showWhen == ShowWhen.IfCTA)
        {
            m_content.gameObject.SetActive((m_displayedMultiplierRaw < 2));
        }
        else
        {
            m_content.gameObject.SetActive(m_showWhen == ShowWhen.Always ? true : false);
        }
    }

    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // After either charge-down clip, the first entry in m_iviStates is shown and every other
        // entry is hidden.
        if (stateInfo.IsName("2x_charge_down") ||
            stateInfo.IsName("4x_charge_down"))
        {
            m_iviStates[0].Parent.SetActive(true);
            for (int i = 1; i < m_iviStates.Count; i++)
            {
                m_iviStates[i].Parent.SetActive(false);
            }
            
            RefreshSoftCurrencyFX();
        }
        
    }

    void RefreshSoftCurrencyFX()
    {
        // The soft-currency effect runs for raw multipliers of 4 and above, which covers X4 and
        // X5.
        m_currencyTextAnimator.SetBool("SoftCurrencyFX", m_displayedMultiplierRaw >= 4);
    }
}
