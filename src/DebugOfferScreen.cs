/// <summary>
/// Debug menu tab whose profile save and load do nothing.
/// </summary>
public class DebugOfferScreen : DebugMenuTab
{
	public override void SaveProfile()
	{
	}

	public override void LoadProfile()
	{
	}
}
