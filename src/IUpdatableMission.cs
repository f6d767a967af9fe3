public interface IUpdatableMission
{
	/// <summary>
	/// Unity calls this by itself only on an enabled MonoBehaviour; for any other implementer,
	/// something else must call it.
	/// </summary>
	void Update();
}
