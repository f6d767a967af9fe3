/// <summary>
/// Sound keys for collection characters; Count equals the number of keys before it.
/// </summary>
public enum CollectionAudioKey
{
	None,
	Attack,
	Death,
	Poke,
	Special,
	Move,
	Entering,
	Hit,
	Count
}
