/// <summary>
/// Enumerated type to define flags for input blockers.
/// </summary>
public enum InputBlockFlags : uint
{
	/// <summary>
	/// Each blocker owns one bit, so several can be held at once. A new one takes 1 &lt;&lt; 8, and
	/// the uint allows bits up to 1 &lt;&lt; 31.
	/// </summary>
	None = 0, // No flag
	EnvironmentScroll = (1 << 0), // Player is actively panning the environment
	MonsterCollectionAnim = (1 << 1), // Player has opened monster collection and monster is animating into view
	NameEntryProcessing = (1 << 2), // Player has confirmed a name and it is being processed
	PopupLoading = (1 << 3), // Player has tapped a popup button but the popup is loading
	IVIWheelSpin = (1 << 4), // Player cannot interact until a spin has completed
	RaidResults = (1 << 5), // Player cannot interact until the raid result has be viewed.
	PVPHubProcessing = (1 << 6), // Player is not allowed to interact until they have processed the cloudload conflict popup
	ExitConfirmation = (1 << 7), // Player is not allowed to interact until they choose for the request back button exit from app question		
}
// Note if you add more to the above the IVIWheel.updateIVIFreeLockState, raidSettlementManager.IsBlockingInput,
// CardsTray.CanOpen(), EnvironmentManager.OnPan(), CharacterBase.OnTap() will require updating.
