/// <summary>
/// Data for one tutorial speech message, including an optional faction filter.
/// </summary>
public class TutorialSpeechData
{
    public string ID;
    public string Character;
    public string Face;
    public string Faction;
}
