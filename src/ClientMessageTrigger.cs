using System;
using UnityEngine;

[Serializable]
public class ClientMessageTrigger
{
    public ClientMessageDefinition.MessageTriggerType Type
    {
        get { return m_triggerType; }
    }

    public string[] Parameters
    {
        get { return m_triggerParameters; }
    }

    /// <summary>
    /// Initialises this instance from a set of tokens in the ClientMessageDatabase.tsv
    /// </summary>
    /// <param name="parameters"></param>
    public virtual void InitialiseParameters(string[] parameters)
    {
        // Subclasses must override this; the base only logs, so a missing override shows up as a
        // logged exception, not a crash.
        Debug.LogException(new NotImplementedException());
    }

    /// <summary>
    /// Is the criteria completed
    /// </summary>
    /// <returns></returns>
    public virtual bool IsTriggered()
    {
        // The base reports not triggered, so a trigger type without an override never fires its
        // message.
        Debug.LogException(new NotImplementedException());
        return false;
    }

    [SerializeField]
    private ClientMessageDefinition.MessageTriggerType m_triggerType;

    [SerializeField]
    private string[] m_triggerParameters;
}
