/*
 * Supplies the texts and link for a forced-upgrade prompt by overriding ForceUpgradeHandler's four
 * properties. Title, Body and Button are translated through the Localisation singleton on every
 * read, so they follow the current language. URL always returns the fixed link constant.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed.AppIntegration;

public class DKCForcedUpgradeHandler : ForceUpgradeHandler
{
    public const string ForceUpgradeLink = "https://upgrade-links.example/services/links/play/dkc";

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
