/*
 * Shows and cycles the multi-buy amount held in EnvironmentManager.Context. The label is redrawn
 * on a language change, on prestige, on a toggle, and whenever Update sees the context's stage
 * differ from the cached one. The button's hit area and background stay disabled until at least
 * one currency generator is unlocked. While none is unlocked, an X10 or X50 stage is forced back
 * to X1.
 */
using UnityEngine;
using UnityEngine.UI;
using Clicker.Core;

public class MultiplierButton : MonoBehaviour
{
    [SerializeField]
    private Text m_multiplierText;

    [SerializeField]
    private HitArea m_hitArea;

    [SerializeField]
    private Sprite m_backgroundDisabled;

    [SerializeField]
    private Sprite m_backgroundNormal;

    [SerializeField]
    private Image m_background;

    /// <summary>
    /// Last stage drawn on the label; Refresh updates it, and Update compares it with the context
    /// to catch changes made elsewhere.
    /// </summary>
    private EnvironmentContext.MultiBuyStages m_multiBuyStage;

    void Start()
    {
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent += Refresh;

        m_multiBuyStage = EnvironmentManager.Context.MultiBuyStage;
        Refresh();
    }

    void OnEnable()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnGeneratorPurchased;

        UpdateDisabled();

        Refresh();
    }

    void OnDisable()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass -= OnPrestige;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnGeneratorPurchased;
    }

    private void OnPrestige()
    {
        Refresh();
        UpdateDisabled();
    }

    void OnGeneratorPurchased(CurrencyGenerator generator, int increase)
    {
        UpdateDisabled();
    }

    void UpdateDisabled()
    {
        bool enabled = ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorsUnlocked > 0;

        SetEnabled(enabled);
    }

    void SetEnabled(bool enabled)
    {
        m_hitArea.enabled = enabled;
        m_background.sprite = enabled ? m_backgroundNormal : m_backgroundDisabled;
    }

    void Update()
    {
        // keep button in sync
        if (m_multiBuyStage != EnvironmentManager.Context.MultiBuyStage)
        {
            Refresh();
        }
        
        // Uses the cached stage, which the check above has just synced through Refresh, so a Max
        // stage is left alone.
        if(ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorsUnlocked == 0 
        && (m_multiBuyStage == EnvironmentContext.MultiBuyStages.X10 
            || m_multiBuyStage == EnvironmentContext.MultiBuyStages.X50))
        {
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X1);
            m_multiBuyStage = EnvironmentContext.MultiBuyStages.X1;
            Refresh();
        }
    }

    void Refresh()
    {
        if (EnvironmentManager.Context.MultiBuyStage == EnvironmentContext.MultiBuyStages.Max)
        {
            m_multiplierText.SetLocalisedText("MULTIBUY_MAX");
        }
        else
        {
            // A MultiBuyValue of 10 gives a small x followed by 10.
            m_multiplierText.SetText(string.Format("<size=9>x</size>{0}", EnvironmentManager.Context.MultiBuyValue));
        }

        m_multiBuyStage = EnvironmentManager.Context.MultiBuyStage;
    }

    public void _ToggleMultiplier()
    {
        EnvironmentManager.Context.ToggleMultiBuyStage();
        // Redraws at once rather than waiting for Update to notice the new stage.
        Refresh();
    }
}
