/// <summary>
/// A debug menu tab whose profile save and load overrides do nothing.
/// </summary>
public class DebugInboxScreen : DebugMenuTab
{
    public override void SaveProfile()
    {
        
    }

    public override void LoadProfile()
    {

    }
}
