/* Definition of all the possible lock states for validation of record structures
 */

public enum LockState
{
	/// <summary>
	/// None is 0, so an unset record reads as having no lock.
	/// </summary>
	None, // No lock.
	Locked, // Record is locked.
	Unlocked, // Record has been unlocked.
	Owned, // Record is owned.
	MAX // Must always be last entry.
};
