/*
 * Plays a named clip loaded from the Resources "Audio" folder by spawning a copy of audioPrefab,
 * which must carry an AudioSource and a DestroyAfter. The DestroyAfter then removes the copy once
 * the clip's length has passed.
 */
using UnityEngine;


public class AudioManager : MonoBehaviour
{

	private static AudioManager instance;
	public static AudioManager get
	{
		get
		{
			// The scene instance is looked up on first use and cached, and it is looked up again
			// if the cached one has been destroyed.
			if(instance == null)
				instance = FindObjectOfType<AudioManager>();
			return instance;
		}
	}

	public GameObject audioPrefab;
	
	public void PlaySound(string name, float volume = 1, bool randomizePitch = false)
	{
		AudioClip clip = Resources.Load<AudioClip>("Audio/" + name);
		if(clip == null)
		{
			Debug.LogWarning("Couldn't play " + name + " cause nie ma go");
			return;
		}
		var spawned = Instantiate(audioPrefab);
		var source = spawned.GetComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		if(randomizePitch)
			source.pitch += Random.Range(-0.1f, 0.1f);
		source.Play();
		var destroy = spawned.GetComponent<DestroyAfter>();
		destroy.duration = clip.length;
		destroy.enabled = true;
	}

}
