public static class TutorialEvents
{
    // Callback invoked when a player dismisses a tutorial message prematurely
    public static event System.Action OnTutorialDismissed;

    #region Event Wrappers

    /// <summary>
    /// Does nothing when no handler is subscribed.
    /// </summary>
    public static void FireOnTutorialDismissed()
    {
        if (OnTutorialDismissed != null)
        {
            OnTutorialDismissed();
        }
    }

    #endregion
}
