/*
 * Client message trigger that fires when the device manufacturer string contains a configured
 * name, compared in lower case. The first parameter sets the name, and the device value is lowered
 * and cached on the first non-empty read.
 */
using System;
using MelriLor.Core;

public class DeviceManufacturerTrigger : ClientMessageTrigger
{
    public override void InitialiseParameters(string[] parameters)
    {
        m_manufacturerName = parameters[0].ToLower();
    }

    public override bool IsTriggered()
    {
        var currentManufacturer = MelriLor.Core.Parameters.Manufacter;
        if (string.IsNullOrEmpty(currentManufacturer))
        {
            return false;
        }
        if (string.IsNullOrEmpty(m_cachedManufacturerName))
        {
            m_cachedManufacturerName = currentManufacturer.ToLower();
        }
        // This is a substring match, so a short name can match several manufacturers.
        return m_cachedManufacturerName.Contains(m_manufacturerName);
    }


    /// <summary>
    /// The manufacturer name the device must contain in order to trigger this action
    /// </summary>

    [UnityEngine.SerializeField]
    private string m_manufacturerName;

    private string m_cachedManufacturerName;
}
