/// <summary>
/// Each method plays one character sound event and returns the AudioSource that plays it.
/// </summary>
public interface ICharacterSoundBase {
	UnityEngine.AudioSource PlayEnterSound();
	UnityEngine.AudioSource PlayHitSound();
	UnityEngine.AudioSource PlayAttackSound();
	UnityEngine.AudioSource PlayPokeSound();
	UnityEngine.AudioSource PlayFootStepSound();
	UnityEngine.AudioSource PlayDeathSound();
}
