/*
 * Shows one purchasable chest in a shop. On wake it builds the chest from the serialized id and
 * deactivates itself if that fails. Otherwise it sets the buy button's state from the chest cap,
 * shows the price and name, and hands the definition to every rarity display under it. The buy
 * button opens an info popup whose confirm callback is PurchaseChest. That method checks the cap,
 * spends premium currency and, on success, waits for the reward routine before raising the cap
 * counter; if spending fails it opens the not-enough-gems popup.
 */
using UnityEngine;
using System.Collections;
using MelriLor.Core;
using System.Collections.Generic;
using MelriLor.Localisation;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Clicker.Core;

public class MonsterChest : MonoBehaviour
{
    [SerializeField]
    DKCButton m_buyButton;
    [SerializeField]
    [FormerlySerializedAs("m_rewardId")]
    string m_chestId = string.Empty;
    [SerializeField]
    LocaliseText m_nameText;
    Chest m_chest;
    List<MonsterChestRarity> m_chestRaritys = new List<MonsterChestRarity>();

    void Awake()
    {
        // Refills the existing list in place with the rarity components on this object and its
        // active children.
        GetComponentsInChildren(m_chestRaritys);
        m_chest = ManagerCollection.Get<ChestManager>().MakeChest(m_chestId);
        if (m_chest == null)
        {
            DKCLog.Warning("Chest specified for monster chest is invalid: " + m_chestId);
            // Deactivating hides the tile, so the buy button cannot be pressed while m_chest is
            // null; the rest of setup is skipped.
            gameObject.SetActive(false);
            return;
        }

        var chestCapManager = ManagerCollection.Get<ChestCapManager>();
        // The button state is set only here at wake, from the cap as it stands then.
        if (chestCapManager != null && chestCapManager.IsCapEnabled && chestCapManager.IsCapped)
        {
            m_buyButton.SetState(DKCButton.ButtonStates.Disabled);
        }
        else
        {
            m_buyButton.SetState(DKCButton.ButtonStates.Normal);
        }
        m_buyButton.SetText(m_chest.Definition.PurchaseCost.CurrencyToString(0, true, false));
        m_nameText.SetKey(LocalisationStrings.GetChestName(m_chest.Definition.Type));
        for (int i = 0; i < m_chestRaritys.Count; i++)
        {
            m_chestRaritys[i].Initialise(m_chest.Definition);
        }
    }

    public void OnBuyButton()
    {
        // PurchaseChest is passed as the confirm callback, so spending happens only after the
        // player confirms in the popup.
        ChestInfoPopup.ShowPopup(this, m_chest, ChestInfoDisplayType.PurchaseWithGems, PurchaseChest, null);
    }

    public void PurchaseChest()
    {
        var chestCapManager = ManagerCollection.Get<ChestCapManager>();
        if (chestCapManager != null && chestCapManager.IsCapEnabled)
        {
            // Only these three types are refused when capped; other chest types go on to the
            // purchase.
            if (m_chest.Definition.Type == ChestType.Mega || m_chest.Definition.Type == ChestType.Hyper || m_chest.Definition.Type == ChestType.Ultra)
            {
                if (chestCapManager.IsCapped)
                {
                    StartCoroutine(ShowErrorPopup("ERROR_PURCHASING_TITLE", "ERROR_CHESTS_CAPPED"));
                    return;
                }
            }
        }

        if (SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Spend(m_chest.Definition.PurchaseCost, EconomyTracking.Context.Collection_Chest_Purchase))
        {
            var soundManager = ManagerCollection.Get<SoundManager>();
            soundManager.PlaySoundType(SFXAudioKey.UI_Button_RoomPurchase50X, null);

            StartCoroutine(ObtainChestRoutine());
        }
        else
        {
            var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
            StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.NotEnoughGems));
        }
    }

    private IEnumerator ShowErrorPopup(string titleKey, string messageKey)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // Waiting on the load coroutine means the popup exists before it is fetched and populated.
        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ErrorMessage));
        var popup = sceneManager.GetCurrentPopup<GenericErrorPopup>();
        if (popup != null)
        {
            popup.Populate(titleKey, messageKey, GenericErrorPopup.Options.Continue);
            yield return popup.WaitForClose();
        }
    }

    IEnumerator ObtainChestRoutine()
    {
        // The reward routine must finish before the collection is marked seen and the cap counter
        // is raised.
        yield return StartCoroutine(ManagerCollection.Get<ChestRewardManager>().ObtainChestRoutine(m_chest, EconomyTracking.Context.Collection_Chest_Purchase));
        ManagerCollection.Get<CharacterManager>().MarkAllSeenInCollection();

        var chestCapManager = ManagerCollection.Get<ChestCapManager>();
        if (chestCapManager != null && chestCapManager.IsCapEnabled)
        {
            chestCapManager.IncrementCounter();
        }
    }
}
