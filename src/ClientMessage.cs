/*
 * Wraps one client message definition with the triggers built from it and a triggered flag. The
 * message may fire only when it has at least one trigger and every trigger reports true; the flag
 * itself is set by whoever consumes the message.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core.Storage;

public class ClientMessage
{
    public ClientMessage(ClientMessageDefinition defintion)
    {
        m_definition = defintion;
        // Triggers are created once here, so CanTrigger reuses the same instances on every check.
        m_triggers = m_definition.CreateTriggers();
    }

    public ClientMessageDefinition Definition
    {
        get { return m_definition; }
    }

    public List<ClientMessageTrigger> Triggers
    {
        get { return m_triggers; }
    }

    public bool IsTriggered
    {
        get { return m_triggered; }
        set { m_triggered = value; }
    }

    public bool CanTrigger()
    {
        // A message with no triggers never fires.
        if (m_triggers == null || m_triggers.Count == 0)
        {
            // no triggers registered
            return false;
        }
        for (int i = 0; i < m_triggers.Count; i++)
        {
            if (m_triggers[i].IsTriggered() == false)
            {
                // not all triggers triggered
                return false;
            }
        }

        return true;
    }

    private ClientMessageDefinition m_definition;

    private List<ClientMessageTrigger> m_triggers;

    private bool m_triggered;
}
