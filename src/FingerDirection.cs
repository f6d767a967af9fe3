/// <summary>
/// Tells which way a pointing finger indicator faces: up or down.
/// </summary>
public enum FingerDirection
{
	PointUp,
	PointDown
}
