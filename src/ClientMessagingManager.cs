/*
 * Turns client message definitions into inbox messages once all their triggers are met, and
 * remembers which ones have fired across saves. LoadData builds the ClientMessage list from the
 * database, and LoadProfile restores the set of fired IDs from key-value storage. PostLoadProfile,
 * game area updates and inbox changes all rerun the check. Each newly met message is marked,
 * recorded by ID, pushed to the inbox manager as a never-expiring client-only message, and a
 * profile save is queued. Initialise and Shutdown subscribe and unsubscribe the two event
 * handlers, so they should be called as a pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.Core;

public class ClientMessagingManager : MonoBehaviour, IInitialised, IDataLoadable, IProfileDelegate
{
    /// <summary>
    /// Storage key for the list of fired message IDs; changing it means saved IDs are no longer
    /// found and messages can fire again.
    /// </summary>
    private const string m_kClientMessageManagerTriggeredMessagesSaveID = "cmm:tm";

    public void Initialise()
    {
        ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated += OnGameAreaUpdated;
        ManagerCollection.Get<InboxManager>().OnMessagesChanged += OnInboxMessagesChanged;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated -= OnGameAreaUpdated;
        ManagerCollection.Get<InboxManager>().OnMessagesChanged -= OnInboxMessagesChanged;
    }

    public void LoadData(IDataLoader loader)
    {
        ClientMessageDatabase database = loader.Load<ClientMessageDatabase>(ClientMessageDatabase.ResourcesDataFile);

        m_messages = new List<ClientMessage>(database.Definitions.Count);
        for (int i = 0; i < database.Definitions.Count; ++i)
        {
            m_messages.Add(new ClientMessage(database[i]));
        }
    }

    public string Id
    {
        get { return GetType().Name; }
    }

    public void SaveProfile()
    {
        // The stored list is cleared and rewritten in full on each save, in bulk, so it mirrors
        // the HashSet exactly.
        ListValue triggeredMessages = KeyValueStorage.GrabList(m_kClientMessageManagerTriggeredMessagesSaveID);
        triggeredMessages.Clear();

        foreach (var id in m_triggeredMessages)
        {
            triggeredMessages.BulkAdd(id);
        }
        triggeredMessages.FinishBulk();
    }

    public void LoadProfile()
    {
        m_triggeredMessages.Clear();
        ListValue triggeredMessages;
        if (KeyValueStorage.TryGetKeyValue(m_kClientMessageManagerTriggeredMessagesSaveID, out triggeredMessages))
        {
            for (int i = 0; i < triggeredMessages.Count; ++i)
            {
                string messageID = (string)triggeredMessages[i];
                m_triggeredMessages.Add(messageID);
            }
        }
    }

    public void PostLoadProfile()
    {
        CheckForTriggeredMessages();
    }

    private void OnInboxMessagesChanged()
    {
        CheckForTriggeredMessages();
    }

    private void OnGameAreaUpdated(IGameAreaState area)
    {
        CheckForTriggeredMessages();
    }

    private void CheckForTriggeredMessages()
    {
        // Before LoadData runs there is nothing to check, so earlier events are ignored.
        if (m_messages == null)
        {
            return;
        }

        for (int i = 0; i < m_messages.Count; ++i)
        {
            ClientMessage message = m_messages[i];
            // Both the per-message flag and the saved ID set are checked: the flag guards within a
            // session, and the ID set stops a message from firing again after a reload.
            if (!message.IsTriggered && message.CanTrigger() && !m_triggeredMessages.Contains(message.Definition.ID))
            {
                // message new!
                message.IsTriggered = true;
                m_triggeredMessages.Add(message.Definition.ID);

                ActivateMessage(message);

                Profile.Instance.QueueSave(this);
            }
        }
    }

    private void ActivateMessage(ClientMessage message)
    {
        const int kClientOnlyMessageTypeID = 300; // CS custom client-only message

        var customInboxMessage = new ClientOnlyInboxMessage(message.Definition.ID, InboxMessageType.CustomerSupport, kClientOnlyMessageTypeID, null);

        // Chest messages read the chest ID from the first type parameter, which must be present.
        if (message.Definition.Type == ClientMessageDefinition.MessageType.Chest)
        {
            customInboxMessage.SetChest(message.Definition.TypeParameters[0]);
        }

        customInboxMessage.SetMessageText(message.Definition.Title, message.Definition.Message);
        customInboxMessage.SetShouldLocalise(message.Definition.ShouldLocaliseText);
        customInboxMessage.SetNeverExpires();

        ManagerCollection.Get<InboxManager>().AddClientOnlyMessage(customInboxMessage);
    }

    private List<ClientMessage> m_messages;

    private HashSet<string> m_triggeredMessages = new HashSet<string>();
}
