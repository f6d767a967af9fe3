/*
 * Asset that holds the configured notifications: one entry per NotificationType, re-engagement
 * entries keyed by days away, and test entries. Each NotificationData carries an id, an enabled
 * flag, a stack value and a priority value. It builds its title and description by translating its
 * string id with a _TITLE or _DESC suffix, and fills in the player name when the text asks for it.
 */
using System.Collections.Generic;

using UnityEngine;
using MelriLor.Localisation;
using MelriLor.Core.Storage;

public class NotificationDatabase : ScriptableObject
{
  public enum NotificationType
  {
    FreeChestRestocked,
    SpinWheel,
    CheckEarnings,
    RaidKeysReset
  }

  [System.Serializable]
  public class NotificationData
  {
    [SerializeField]
    [Tooltip("Unique number for this notification")]
    private int m_id;
    [SerializeField]
    [Tooltip("Should we show this notification")]
    private bool m_enabled = true;
    [Tooltip("notifications with the same stack number will replace each other. -1 == no stacking")]
    [SerializeField]
    private int m_stack = -1;
    [SerializeField]
    [Tooltip("High priority will prevent other notifications on the same stack overriding. -1 == ignore priority")]
    private int m_priority = -1;
    [SerializeField]
    private string m_stringId = string.Empty;

    public bool Enabled { get { return m_enabled; } }
    public int ID { get { return m_id; } }
    public int Stack { get { return m_stack; } }
    public int Priority { get { return m_priority; } }

    public string Title { get { return TranslateString(m_stringId + "_TITLE"); } }
    public string Description { get { return TranslateString(m_stringId + "_DESC"); } }

    /// <summary>
    /// Translates the id. If the text contains {playername}, the stored pvp name replaces it; when
    /// no name is stored, the translation of the id plus _DEFAULT is used instead.
    /// </summary>
    private string TranslateString(string id)
    {
      string translation = Localisation.Instance.Translate(id);

      if(translation.Contains("{playername}"))
      {
        string playerName = (string)KeyValueStorage.GetValue("dojo.pvp.name", string.Empty);
        
        if(!string.IsNullOrEmpty(playerName))
        {
          translation = translation.Replace("{playername}", playerName);
        }
        else
        {
          translation = Localisation.Instance.Translate(id + "_DEFAULT");
        }
      }

      // Any remaining brace is formatted with two empty arguments, so {0} and {1} vanish:
      // "{0}Chest ready{1}" becomes "Chest ready". Other placeholders, such as {2} or a leftover
      // {playername}, throw; the exception is caught, a warning is logged, and the unformatted
      // text is returned.
      if (translation.Contains("{"))
      {
        try
        {
          translation = string.Format(translation, string.Empty, string.Empty);
        }
        catch
        {
          DKCLog.Warning("Exception while formatting string id: " + id + ", format string: " + translation);
        }
      }

      return translation;
    }
  }

  [System.Serializable]
  public class NotificationDefinition
  {
    [SerializeField]
    private NotificationType m_notificationType;
    [SerializeField]
    private NotificationData m_data;

    public NotificationType Type { get { return m_notificationType; } }
    public NotificationData Data { get { return m_data; } }
  }

  [System.Serializable]
  public class ReEngageDefition
  {
    [SerializeField]
    private int m_daysGone;
    [SerializeField]
    private NotificationData m_data;

    public int DaysGone { get { return m_daysGone; } }
    public NotificationData Data { get { return m_data; } }
  }

  [SerializeField]
  private List<NotificationDefinition> m_notificationDefintions;
  [SerializeField]
  private List<ReEngageDefition> m_reEngagementDefinitions;
  [SerializeField]
  private List<NotificationData> m_testNotifications;

  /// <summary>
  /// Linear search that returns the data of the first definition with a matching type, or null when
  /// the type has no entry.
  /// </summary>
  public NotificationData GetNotificationDefintion(NotificationType type)
  {
    foreach (NotificationDefinition def in m_notificationDefintions)
    {
      if (type == def.Type)
      {
        return def.Data;
      }
    }

    return null;
  }

  public List<ReEngageDefition> ReEngagementDefinition
  {
    get { return m_reEngagementDefinitions; }
  }

  public List<NotificationData> TestNotifications
  {
    get
    {
      return m_testNotifications;
    }
  }
}
