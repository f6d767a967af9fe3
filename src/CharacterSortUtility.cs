using System;
using UnityEngine;

public static class CharacterSortUtility
{
    public static readonly string[] RARITIES =
    {
        "nuf_common",
        "common",
        "rare",
        "epic"
    };

    public static readonly string[] LOCATIONS =
    {
        "L000",
        "L001",
        "L002",
        "L003",
        "L004",
        "LIMITED",
    };

    private static CharacterUnlockDatabase s_unlockDatabase;

    /// <summary>
    /// None is -1 so that Name starts at 0, and MAX equals the number of real sort types.
    /// </summary>
    public enum SortType
    {
        None = -1,
        Name,
        Rarity,
        Type,
        Location,
        MAX
    }

    /// <summary>
    /// Compares raw IDs with string.CompareTo, which is culture-sensitive, not ordinal.
    /// </summary>
    public static int SortByName<T>(T a, T b) where T : DatabaseDefinition
    {
        return a.ID.CompareTo(b.ID);
    }

    public static int SortByRarity<T>(T a, T b) where T : DatabaseDefinition
    {
        // Strips a leading match of the pattern built from RARITIES before comparing.
        string aNameOnly = System.Text.RegularExpressions.Regex.Replace(a.ID, "^(" + string.Join("|", RARITIES) + ")", string.Empty);
        string bNameOnly = System.Text.RegularExpressions.Regex.Replace(b.ID, "^(" + string.Join("|", RARITIES) + ")", string.Empty);
        return aNameOnly.CompareTo(bNameOnly);
    }

    // Sorting logic: 1. by unlock location defined in CharacterUnlockDatabase, 2. non-unlocked characters are last and don't have a sort order between themselves
    public static int SortByLocation<T>(T a, T b) where T : DatabaseDefinition
    {
        // if not assigned, assign from resources
        if (s_unlockDatabase == null)
        {
            // Loaded on first use and cached statically for every later comparison.
            s_unlockDatabase = Resources.Load<CharacterUnlockDatabase>("Data/CharacterUnlockDatabase");
        }

        CharacterUnlockDefinition firstCharacter = s_unlockDatabase.GetDefinitionByStringId(a.ID, false);
        CharacterUnlockDefinition secondCharacter = s_unlockDatabase.GetDefinitionByStringId(b.ID, false);

        // if one character is unlocked but the other is not, the unlocked one is first (sorted last)
        if (firstCharacter == null && secondCharacter != null)
        {
            return 1;
        }
        else if (firstCharacter != null && secondCharacter == null)
        {
            return -1;
        }
        // if doesn't have definition for either characters then there is no sort order between them
        else if (firstCharacter == null && secondCharacter == null)
        {
            return 0;
        }

        // Only the last character of UnlockLocation is parsed as the area number, e.g. "L003"
        // gives 3; a non-numeric last character uses the location's index in LOCATIONS.
        int firstUnlockArea = GetUnlockArea(firstCharacter.UnlockLocation);
        int secondUnlockArea = GetUnlockArea(secondCharacter.UnlockLocation);
        
        return firstUnlockArea.CompareTo(secondUnlockArea);
    }
    
    private static int GetUnlockArea(string location)
    {
        int area;
        return int.TryParse(location[location.Length - 1].ToString(), out area) ? area : Array.IndexOf(LOCATIONS, location);
    }

    public static int SortByType<T>(T a, T b) where T : DatabaseDefinition
    {
        // Removes every match of the rarity pattern anywhere in the ID, not only a leading one.
        string aName = System.Text.RegularExpressions.Regex.Replace(a.ID, string.Join("|", RARITIES), string.Empty);
        string bName = System.Text.RegularExpressions.Regex.Replace(b.ID, string.Join("|", RARITIES), string.Empty);
        return aName.CompareTo(bName);
    }
}
