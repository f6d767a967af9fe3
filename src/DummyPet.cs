/*
 * Implements the collectable and data-based unit interfaces with constant answers for a pet whose
 * Id is fixed to "pet_pig". It is never unlocked, owned, new or seen, has no rarity, level or
 * duplicates, and every mutator does nothing. Only Definition does real work, asking the pet
 * manager for the definition that matches the fixed Id.
 */
using UnityEngine;

public class DummyPet : ICollectable, IDataBasedUnit
{
    public bool IsUnlocked
    {
        get
        {
            return false;
        }
    }

    public bool IsOwned
    {
        get
        {
            return false;
        }
    }

    public bool IsNew
    {
        get
        {
            return false;
        }
    }

    public bool HasSeenInCollection
    {
        get
        {
            return false;
        }
    }

    public bool IsLimitedEdition
    {
        get
        {
            return false;
        }
    }

    public string Id
    {
        get
        {
            return "pet_pig";
        }
    }

    public Rarity Rarity
    {
        get
        {
            return global::Rarity.None;
        }
    }

    public int FirstTimeWeight
    {
        get
        {
            return 1;
        }
    }

    public int Weight
    {
        get
        {
            return 1;
        }
    }

    public int Level
    {
        get
        {
            return 0;
        }
    }

    public bool CanLevelUp()
    {
        return false;
    }

    /// <summary>
    /// Reports maxed while CanLevelUp reports false, so level-up checks from either side refuse to
    /// level it.
    /// </summary>
    public bool IsLevelMaxed()
    {
        return true;
    }

    public void LevelUp()
    {
    }

    public void SetLevel(int level)
    {
    }

    public int Duplicates
    {
        get
        {
            return 0;
        }
    }

    public int CalculateTotalDuplicatesAcquired()
    {
        return 0;
    }

    public int DuplicatesRequiredForNextLevel()
    {
        return 0;
    }

    public void Adopt()
    {
    }

    public void AddDuplicates(int quantity)
    {
    }

    public void ClearNewFlag()
    {
    }

    /// <summary>
    /// Returns null when no PetManager is registered; otherwise it returns whatever
    /// GetPetDefinition gives for "pet_pig".
    /// </summary>
    public PetDefinition Definition
    {
        get
        {
            PetManager petManager = ManagerCollection.Get<PetManager>();
            if (petManager == null)
            {
                return null;
            }
            return petManager.GetPetDefinition(Id);
        }
    }
}
