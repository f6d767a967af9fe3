/*
 * Base behaviour for a room's UI, bound to one CurrencyGenerator. It shows the localised room
 * name, the purchase price and how many upgrades a purchase buys, and plays a sound matching the
 * multibuy stage when the buy button is used. Initialise must run before the component updates,
 * because Update reads the generator directly. Price and count texts are rewritten only when their
 * values change. RoomUIUnpurchasedState adds a tutorial target on the purchase button and a lock
 * icon.
 */
using Clicker.Core;
using MelriLor;
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class RoomUIState : MonoBehaviour
{
    [SerializeField]
    [Header("Room")]
    private Text m_name;

    [SerializeField]
    [Header("Purchase Button")]
    protected GameObject m_purchaseButtonContainer;

    [SerializeField]
    protected DKCButton m_purchaseButton;

    [SerializeField]
    protected Text[] m_upgradeCountText;

    protected CurrencyGenerator m_generator;

    /// <summary>
    /// -1 means nothing has been written yet, so the first refresh writes the count and any price
    /// not approximately -1.
    /// </summary>
    private double m_lastKnownPurchasePrice = -1d;
    private int m_lastKnownAvailableUpgrades = -1;

    public virtual void Initialise(CurrencyGenerator generator)
    {
        m_generator = generator;

        // Removing before adding keeps repeated Initialise calls from subscribing the handler more
        // than once.
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent -= UpdateRoomText;
        MelriLor.Localisation.Localisation.OnLanguageChangedEvent += UpdateRoomText;

        UpdateRoomText();
    }

    protected void UpdateRoomText()
    {
        m_name.SetLocalisedText(LocalisationStrings.GetRoomName(EnvironmentManager.CurrentEnvironmentIndex, m_generator.Index));
        RefreshPriceOnPurchaseButton();
    }

    public virtual void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    protected bool ShouldUpdate()
    {
        return m_generator != null && gameObject.activeSelf && EnvironmentManager.IsInOwnDungeon;
    }

    protected virtual void Update()
    {
        if (m_generator.CanPurchase(EnvironmentManager.Context.MultiBuyValue))
        {
            m_purchaseButton.SetState(DKCButton.ButtonStates.Normal);
        }
        else
        {
            m_purchaseButton.SetState(DKCButton.ButtonStates.Disabled);
        }

        // At the Max stage the count and price come from GetMaxAfford, so they are recomputed
        // every frame; fixed stages change only when a refresh is called.
        if (EnvironmentManager.Context.MultiBuyStage == EnvironmentContext.MultiBuyStages.Max)
        {
            RefreshPriceOnPurchaseButton();
        }
    }

    public void RefreshPriceOnPurchaseButton()
    {
        double price;

        if (EnvironmentManager.Context.MultiBuyStage == EnvironmentContext.MultiBuyStages.Max)
        {
            // GetMaxAfford supplies both the count and the price; at other stages the count is
            // simply the fixed multibuy value.
            int affordableCount = m_generator.GetMaxAfford(out price);
            SetNumUpgrades(affordableCount);
        }
        else
        {
            price = m_generator.GetPrice(EnvironmentManager.Context.MultiBuyValue);
            SetNumUpgrades(EnvironmentManager.Context.MultiBuyValue);
        }

        // Compared approximately, so tiny floating-point drift in the price doesn't rewrite the
        // text.
        if (!MathsUtils.Approximately(m_lastKnownPurchasePrice, price))
        {
            m_purchaseButton.SetSpecifiedText(price.CurrencyToString(3));
            m_lastKnownPurchasePrice = price;
        }
    }

    private void SetNumUpgrades(int numOfUpgrades)
    {
        // An unchanged count skips re-localising every count text.
        if (m_lastKnownAvailableUpgrades == numOfUpgrades)
        {
            return;
        }

        string countText = numOfUpgrades.ToString();
        foreach (Text upgradeText in m_upgradeCountText)
        {
            upgradeText.SetLocalisedTextParams(countText);
        }

        m_lastKnownAvailableUpgrades = numOfUpgrades;
    }

    public void OnBuyButton()
    {
        if (m_generator == null)
        {
            DKCLog.Error("Room missing generator!");
        }

        // The sound is chosen before Multibuy runs, so IsPurchased is read as it was before this
        // purchase.
        PlayBuySound();
        m_generator.Multibuy();
    }

    private void PlayBuySound()
    {
        SoundManager soundManager = ManagerCollection.Get<SoundManager>();

        // Buying a room not yet owned always plays the new-room sound, whatever the multibuy
        // stage.
        if (!m_generator.IsPurchased)
        {
            soundManager.PlaySoundType(SFXAudioKey.UI_Button_BuyNewRoom, null, null, false, false, false);
            return;
        }

        EnvironmentContext.MultiBuyStages stage = EnvironmentManager.Context.MultiBuyStage;
        switch (stage)
        {
            case EnvironmentContext.MultiBuyStages.X1:
                soundManager.PlaySoundType(SFXAudioKey.UI_Button_RoomPurchase1X, null, null, false, false, false);
                break;
            case EnvironmentContext.MultiBuyStages.X10:
                soundManager.PlaySoundType(SFXAudioKey.UI_Button_RoomPurchase10X, null, null, false, false, false);
                break;
            case EnvironmentContext.MultiBuyStages.X50:
                soundManager.PlaySoundType(SFXAudioKey.UI_Button_RoomPurchase50X, null, null, false, false, false);
                break;
            case EnvironmentContext.MultiBuyStages.Max:
                soundManager.PlaySoundType(SFXAudioKey.UI_Button_RoomPurchaseMAX, null, null, false, false, false);
                break;
            default:
                DKCLog.Warning("Unknown Multibuy Stage: " + stage.ToString());
                break;
        }
    }

    public enum RaidState
    {
        Normal,
        Raided,
        PVP,
    }
}

[Serializable]
public class RoomUIUnpurchasedState : RoomUIState
{
    public GameObject m_lockIcon;

    public override void Initialise(CurrencyGenerator generator)
    {
        base.Initialise(generator);

        // Gives the purchase button a tutorial id built from the generator index, for example
        // room_2_purchase for index 2.
        m_purchaseButton.gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId(string.Format("room_{0}_purchase", generator.Index));
    }

    protected override void Update()
    {
        base.Update();

        // The lock icon shows exactly when the base Update has just set the purchase button to
        // Disabled.
        m_lockIcon.SetActive(!m_generator.CanPurchase(EnvironmentManager.Context.MultiBuyValue));
    }
}
