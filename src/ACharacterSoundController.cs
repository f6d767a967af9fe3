using UnityEngine;
using UnityEngine.Audio;
using MelriLor.Core;

/// <summary>
/// Class which acts as base for all character sound controllers.
/// </summary>
public abstract class ACharacterSoundController : AudioProducer, ICharacterSoundBase
{
	#region Attributes
	
	/// <summary> The sound manager managing all character sound. </summary>
	protected CollectionSoundManager m_characterSoundManager;

	/// <summary> The character to manage the sound of. </summary>
	protected RaidCharacter m_raidCharacter;
	#endregion Attributes
	
	/// <summary> Initialisation of the object. </summary>
	/// <param name="character"> The character to manage the sound of. </param>
	public virtual void Initialize(RaidCharacter character)
	{ 
		m_raidCharacter = character;
		m_characterSoundManager = ManagerCollection.Get<CollectionSoundManager>();
	}

	#region CommonInterface
	/// <summary>
	/// These no-argument forms pass a null source, which the overrides treat as normal playback.
	/// </summary>
	public AudioSource PlayHitSound() { return PlayHitSound(null); }
	public AudioSource PlayFootStepSound() { return PlayFootStepSound(null); }
	public AudioSource PlaySpecialSound() { return PlaySpecialSound(null); }
	public AudioSource PlayDeathSound() { return PlayDeathSound(null); }
	public AudioSource PlayPokeSound() { return PlayPokeSound(null); }
	public AudioSource PlayAttackSound() { return PlayAttackSound(null); }
	public AudioSource PlayEnterSound() { return PlayEnterSound(null); }
	#endregion CommonInterface

	#region ICharacterSoundBase
	/// <summary> Plays the character entering. </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound. </returns>
	public virtual AudioSource PlayEnterSound(AudioSource source)
	{
		return null;
	}

	/// <summary> Plays the character being hit. </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound. </returns>
	public virtual AudioSource PlayHitSound(AudioSource source)
	{
		return null;
	}
	/// <summary> Plays the character making an attack. </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound.</returns>
	public virtual AudioSource PlayAttackSound(AudioSource source)
	{
		return null;
	}
	/// <summary> Plays the character being poked (tapped). </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound. </returns>
	public virtual AudioSource PlayPokeSound(AudioSource source)
	{
		return null;
	}
	/// <summary> Plays the character making a step. </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound. </returns>
	public virtual AudioSource PlayFootStepSound(AudioSource source)
	{
		return null;
	}
	/// <summary> Plays a special raid sound. </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound. </returns>
	public virtual AudioSource PlaySpecialSound(AudioSource source)
	{
		return null;
	}
	/// <summary> Plays the character dying. </summary>
	/// <param name="source"> The source for Audio (null for normal usage). </param>
	/// <returns> The AudioSource which handles the sound. </returns>
	public virtual AudioSource PlayDeathSound(AudioSource source)
	{
		return null;
	}
	#endregion ICharacterSoundBase
}
