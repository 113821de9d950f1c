using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// The sound of an audio content, on the object made from the SceneAudio prefab: LoadOp_Audio sets its fields,
	/// SceneContentInteraction_Audio plays, pauses and stops it. On start the prefab's AudioSource is set up as
	/// configured and its clip loaded from the url; a play asked for before the clip is there waits for it.
	/// </summary>
	public class SceneAudioBehaviour : MonoBehaviour
	{
		public string url;
		public bool threeD;
		public float minDistance;
		public float maxDistance;
		public bool autoPlay;
		public bool loop;
		public float volume;

		private AudioSource source;
		private WWW clipLoad;
		private bool playWhenLoaded;

		public bool IsPlaying { get { return source.isPlaying; } }

		void Awake()
		{
			source = GetComponent<AudioSource>();
		}

		void Start()
		{
			// 1 makes the sound fully 3D with distance falloff; 0 plays it flat in 2D.
			source.spatialBlend = threeD ? 1f : 0f;
			source.minDistance = minDistance;
			source.maxDistance = maxDistance;
			source.loop = loop;
			source.volume = volume;
			clipLoad = new WWW(url);

			if (autoPlay)
			{
				PlayRequest();
			}
		}

		void Update()
		{
			if (clipLoad == null || !clipLoad.isDone)
			{
				return;
			}
			// This runs once per load, because clipLoad is cleared below. After that, PlayRequest
			// plays at once.
			source.clip = string.IsNullOrEmpty(clipLoad.error) ? clipLoad.GetAudioClip() : null;
			if (source.clip == null)
			{
				Debug.LogError("SceneAudioBehaviour: could not load the sound at " + url + ": " + (clipLoad.error ?? "not a sound file"));
			}
			else if (playWhenLoaded)
			{
				source.Play();
			}
			clipLoad = null;
		}

		public void PlayRequest()
		{
			// While the clip is still loading, only the flag is set and Update plays it when the
			// clip arrives. Pause or Stop clear the flag, which cancels that pending play.
			playWhenLoaded = true;
			if (clipLoad == null)
			{
				source.Play();
			}
		}

		public void PauseRequest()
		{
			playWhenLoaded = false;
			source.Pause();
		}

		public void StopRequest()
		{
			playWhenLoaded = false;
			source.Stop();
		}
	}
}
