using UnityEngine;

/// <summary>
/// On a FlashAnimationManager's object: receives the sound events of its clips (frames labelled sound_X or
/// soundevent_X) and plays the clip named X through the AudioSource on this object.
/// </summary>
public class FlashSoundEventHandler : MonoBehaviour
{
	public AudioClip[] sounds = new AudioClip[0];	// the sounds the events may name, by clip name

	public virtual void SoundEventReceived( string soundEvent, FlashMovieClip fmc )
	{
		foreach( AudioClip clip in sounds )
		{
			if( clip != null && clip.name == soundEvent )
			{
				audio.PlayOneShot(clip);
				return;
			}
		}
	}
}
