/*
 * Lists inbox messages and rebuilds the view whenever messages change while the tab is enabled. It
 * keeps a pool of row instances sized to the non-pinned messages and sends any pinned message to a
 * single dedicated row. Each rebuild marks every message as seen and queues one profile save if
 * that changed anything.
 */
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

public class InboxTab : MonoBehaviour {

    [SerializeField] private InboxItem m_inboxItemTemplate;
    [SerializeField] private Transform m_inboxContainer;
    [SerializeField] private InboxItem m_pinnedInboxMessage;
    [SerializeField] private GameObject m_noMessagesText;

    /// <summary>
    /// Pooled rows for non-pinned messages, in display order; Populate grows or trims this list to
    /// match the message count.
    /// </summary>
    private List<InboxItem> m_itemEntries = new List<InboxItem>();

    void OnEnable()
    {
        ManagerCollection.Get<InboxManager>().OnMessagesChanged += Populate;
        Populate();
    }

    void OnDisable()
    {
        // Unsubscribing here pairs with the subscription in OnEnable, so a disabled tab is not
        // rebuilt by later changes.
        ManagerCollection.Get<InboxManager>().OnMessagesChanged -= Populate;
    }

    private void Populate()
    {
        InboxManager manager = ManagerCollection.Get<InboxManager>();
        List<IInboxMessage> messages = manager.GetInboxMessages();
        int numMessages = messages.Count;
        // Pinned messages get no pooled row, e.g. 5 messages with 1 pinned need 4 rows.
        numMessages -= PinnedMessageCount(messages);

        // This checks the full count, so the empty text stays hidden when only pinned messages
        // exist.
        m_noMessagesText.SetActive(messages.Count == 0);

        if (m_itemEntries.Count < numMessages)
        {
            for (int i = m_itemEntries.Count; i < numMessages; ++i)
            {
                InboxItem inst = Instantiate(m_inboxItemTemplate);
                inst.transform.SetParent(m_inboxContainer);
                inst.transform.localPosition = Vector3.zero;
                inst.transform.localScale = Vector3.one;
                m_itemEntries.Add(inst);
            }
        }
        else if(m_itemEntries.Count > numMessages)
        {
            //trim
            while(m_itemEntries.Count > numMessages)
            {
                // Rows are removed from the end, so the rows kept are the ones the fill loop below
                // reuses from index 0.
                Destroy(m_itemEntries[m_itemEntries.Count - 1].gameObject);
                m_itemEntries.RemoveAt(m_itemEntries.Count - 1);
            }
        }

        // The pinned row is hidden first and shown again only if the loop finds a pinned message;
        // if several are pinned, the last one in the list ends up in the slot.
        m_pinnedInboxMessage.SetVisible(false);

        if (messages.Count > 0)
        {
            // I'm going to assume that these messages are sorted in some way, because they're sent in ways that keep
            // them in order.
            System.DateTime currentTime = DKCTime.UtcNow;
            int iter = 0;
            int seenMessages = 0;
            for (int i = 0; i < messages.Count; ++i)
            {
                IInboxMessage message = messages[i];

                if (IsPinned(message))
                {
                    m_pinnedInboxMessage.SetVisible(true);
                    m_pinnedInboxMessage.Initialize(message, currentTime, true);
                }
                else
                {
                    // iter advances only for non-pinned messages, and the pool was sized to
                    // exactly that count, so indexing stays within the list.
                    m_itemEntries[iter++].Initialize(message, currentTime, false);
                }
                if(message.IsSeen == false)
                {
                    message.IsSeen = true;
                    ++seenMessages;
                }
            }
            // One save per rebuild, however many messages were newly seen.
            if (seenMessages > 0)
            {
                SingletonInstance<Profile>.Instance.QueueSave(ManagerCollection.Get<InboxManager>());
            }
        }

        // Forces the layout to rebuild now so new and trimmed rows are placed at once.
        Canvas.ForceUpdateCanvases();
    }

    private int PinnedMessageCount(List<IInboxMessage> messages)
    {
        int result = 0;
        for (int i = 0; i < messages.Count; i++)
        {
            if (IsPinned(messages[i]))
            {
                result++;
            }
        }
        return result;
    }

    private bool IsPinned(IInboxMessage message)
    {
        int pinned = 0;
        // A message counts as pinned only when its pinned field reads exactly 1; a missing field
        // falls back to the default of 0.
        MelriLor.PCubed.Helpers.TryGetTypedValue(message.Data, InboxManager.Fields.PinnedMessage, 0, out pinned);
        return pinned == 1;
    }
}
