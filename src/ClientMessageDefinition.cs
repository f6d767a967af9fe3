using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message the client puts in the inbox by itself once all of its triggers are met.
/// </summary>
[Serializable]
public class ClientMessageDefinition : DatabaseDefinition
{
	public enum MessageType
	{
		/// <summary> Title and body only. </summary>
		Text,
		/// <summary> Also gives the chest whose ID is the first type parameter. </summary>
		Chest
	}

	/// <summary>
	/// Selects the ClientMessageTrigger subclass that checks the trigger's condition.
	/// </summary>
	public enum MessageTriggerType
	{
		GameAreaUnlocked,
		DeviceManufacturer
	}

	[SerializeField]
	private string m_messageId;
	[SerializeField]
	private MessageType m_type;
	[SerializeField]
	private string[] m_typeParameters;
	[SerializeField]
	private string m_title;
	[SerializeField]
	private string m_message;
	[SerializeField]
	private bool m_shouldLocaliseText;
	/// <summary>
	/// The trigger rows as read from data: a type and its parameter tokens each.
	/// </summary>
	[SerializeField]
	private List<ClientMessageTrigger> m_triggers = new List<ClientMessageTrigger>();

	public override string ID
	{
		get { return m_messageId; }
	}

	public MessageType Type
	{
		get { return m_type; }
	}

	public string[] TypeParameters
	{
		get { return m_typeParameters; }
	}

	public string Title
	{
		get { return m_title; }
	}

	public string Message
	{
		get { return m_message; }
	}

	public bool ShouldLocaliseText
	{
		get { return m_shouldLocaliseText; }
	}

	/// <summary>
	/// New live triggers, one per trigger row, each initialised from its row's parameters. Rows
	/// of a type without a trigger class are logged and left out.
	/// </summary>
	public List<ClientMessageTrigger> CreateTriggers()
	{
		var triggers = new List<ClientMessageTrigger>(m_triggers.Count);
		for (int i = 0; i < m_triggers.Count; ++i)
		{
			ClientMessageTrigger trigger;
			switch (m_triggers[i].Type)
			{
				case MessageTriggerType.GameAreaUnlocked:
					trigger = new GameAreaUnlockedTrigger();
					break;
				case MessageTriggerType.DeviceManufacturer:
					trigger = new DeviceManufacturerTrigger();
					break;
				default:
					DKCLog.Error("Client message {0} has an unknown trigger type {1}", m_messageId, m_triggers[i].Type);
					continue;
			}

			trigger.InitialiseParameters(m_triggers[i].Parameters);
			triggers.Add(trigger);
		}
		return triggers;
	}
}
