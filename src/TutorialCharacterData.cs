/*
 * Serializable settings for one tutorial character: its identifier, placement flags, an audio key
 * and its list of face entries.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class TutorialCharacterData
{
    public string CharacterIdentifier = string.Empty;
    public bool InEnvironment = false;
    public bool ShowOutsideBox = false;
    public SFXAudioKey AudioKey;
    public List<TutorialCharacterFaceData> Faces = new List<TutorialCharacterFaceData>();
}
