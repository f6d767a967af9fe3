/*
 * Serializable entry holding one face identifier for a tutorial character.
 */
using System;

using UnityEngine;

[System.Serializable]
public class TutorialCharacterFaceData
{
    public string CharacterFaceId = string.Empty;
}
