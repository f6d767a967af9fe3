/// <summary>
/// Met once the configured game area is available.
/// </summary>
public class GameAreaUnlockedTrigger : ClientMessageTrigger
{
    public override void InitialiseParameters(string[] parameters)
    {
        // The first token is parsed as an int then cast to short before GameAreas; a non-numeric
        // or missing token throws.
        m_gameAreaTrigger = (GameAreas)(short)int.Parse(parameters[0]);
    }

    public override bool IsTriggered()
    {
        var gameAreaManager = ManagerCollection.Get<GameAreaManager>();
        var area = gameAreaManager.GetArea(m_gameAreaTrigger);
        return area.IsAvailable;
    }

    /// <summary>
	/// The GameArea that must be a specific state in order to trigger this action
	/// </summary>

    [UnityEngine.SerializeField]
    private GameAreas m_gameAreaTrigger;
}
