using System;
using UnityEngine;

/// <summary>
/// Relic visuals, looked up by the relic's ID.
/// </summary>
[Serializable]
public class ArtifactVisualDefinition : DatabaseDefinition
{
    [SerializeField] private string m_relicId;
    [SerializeField] private Sprite m_sprite;

    public override string ID
    {
        get { return m_relicId; }
    }

    /// <summary>
    /// Warns on a missing sprite but returns it anyway, so the UI may receive null.
    /// </summary>
    public Sprite Sprite
    {
        get
        {
            if (m_sprite == null)
            {
                DKCLog.Warning("Missing sprite for relic {0}", m_relicId);
            }
            return m_sprite;
        }
    }
}
