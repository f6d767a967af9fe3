/*
 * Owns the attack StarWallet and stores it in key-value storage under the "StarManager"
 * dictionary, with the wallet's entries written under an "Attack" prefix. On load, star counts
 * found as "Attack.StarsHeld" or "Defense.StarsHeld" are paid into the raid key wallet, and a save
 * is queued when either count is above zero. Initialise must run before the profile methods,
 * because it creates the wallet they use.
 */
using UnityEngine;

//Since right now there's only one type of star, this doesn't do much... but in the future, when there are more
//star types, it will be able to coordinate the award conditions of the stars, and collecting leftover progress on
//stars after you award the star.
public class StarManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    private StarWallet m_attackStarWallet;

    //Constants
    private string m_profileKey = "StarManager";

    #region Accessors
    public StarWallet AttackStarWallet { get { return m_attackStarWallet; } }
    #endregion

    //-------------------------------------------------------------------------
    public void Initialise()
    {
        // The wallet is created here, so SaveProfile and LoadProfile fail on a null field if
        // called before Initialise.
        m_attackStarWallet = new StarWallet(this);
    }

    //-------------------------------------------------------------------------
    public void Shutdown()
    {
    }

    //=============================================================================================
    public string Id { get { return GetType().Name; } }

    //=============================================================================================
    public void SaveProfile()
    {
        MelriLor.Core.Storage.DictionaryValue dictionary = MelriLor.Core.Storage.KeyValueStorage.GrabDictionary(m_profileKey);
        // Clearing first means the dictionary holds only what the wallet writes next.
        dictionary.BulkClear();
        m_attackStarWallet.SaveProfile(dictionary, "Attack");
        dictionary.FinishBulk();
    }

    //=============================================================================================
    public void LoadProfile()
    {
        MelriLor.Core.Storage.DictionaryValue dictionary;
        if (MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>(m_profileKey, out dictionary))
        {
            // Missing counts default to 0, so an empty dictionary pays out nothing.
            int attackStarCount = dictionary.Get<int>("Attack.StarsHeld", 0);
            int defenseStarCount = dictionary.Get<int>("Defense.StarsHeld", 0);

            if (attackStarCount > 0)
            {
                // Held attack stars are credited as raid keys under the PvP_Attack economy
                // context; defence stars below use PvP_Defence.
                Profile.Instance.GetWallet(Currency.RaidKeyCurrency).Add(attackStarCount, EconomyTracking.Context.PvP_Attack, null);
            }
            if (defenseStarCount > 0)
            {
                Profile.Instance.GetWallet(Currency.RaidKeyCurrency).Add(defenseStarCount, EconomyTracking.Context.PvP_Defence, null);
            }

            if (attackStarCount > 0 || defenseStarCount > 0)
            {
                // The save is queued only when something was credited, so unchanged profiles are
                // not rewritten.
                Profile.Instance.QueueSave(this);
            }
        }

        // Runs whether or not the dictionary was found in storage.
        m_attackStarWallet.LoadProfile(dictionary, "Attack");
    }

    //-------------------------------------------------------------------------
    public void PostLoadProfile()
    {
    }
}
