/// <summary>
/// What a back press did, from SceneTransitionManager.BackPressed.
/// </summary>
public enum BackPressedResult
{
    NotHandled,
    ConsumedByCustomHandler,
    PopupPopped,
    SectionExited,
}
