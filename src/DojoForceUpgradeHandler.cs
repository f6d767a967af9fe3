/*
 * Overrides ForceUpgradeHandler's four properties for a forced-upgrade prompt. Title, Body and
 * Button are translated by key through the Localisation singleton each time they are read. URL
 * returns this class's own fixed link constant.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed.AppIntegration;

public class DojoForceUpgradeHandler : ForceUpgradeHandler
{
    public const string ForceUpgradeLink = "https://upgrade-links.example/services/links/play/dojo";

    public override string Title
    {
        get
        {
            return Singleton<Localisation>.Instance.Translate("FORCE_UPGRADE_TITLE");
        }
    }

    public override string Body
    {
        get
        {
            return Singleton<Localisation>.Instance.Translate("FORCE_UPGRADE_BODY");
        }
    }

    public override string Button
    {
        get
        {
            return Singleton<Localisation>.Instance.Translate("FORCE_UPGRADE_BUTTON");
        }
    }

    public override string URL
    {
        get
        {
            return ForceUpgradeLink;
        }
    }
}
