namespace MelriLor.Core.Platform
{
    /// <summary>
    /// A native alert dialog of one platform, driven by AlertView. Button presses come back through
    /// the message receiver named in Initialise.
    /// </summary>
    public interface IAlertViewPlatform
    {
        void Initialise(string messageReceiver);

        /// <summary>
        /// Unused buttons are null. displayAlways shows the alert even when one is already up.
        /// </summary>
        void Show(string title, string message, string button0, string button1, string button2, bool displayAlways);

        bool IsVisible();

        void Hide();
    }
}
