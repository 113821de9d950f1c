using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// The sound of an audio content, on the object made from the SceneAudio prefab: LoadOp_Audio sets its fields,
	/// SceneContentInteraction_Audio plays, pauses and stops it.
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

		public bool IsPlaying { get; private set; }

		void Start()
		{
			if (autoPlay)
			{
				PlayRequest();
			}
		}

		public void PlayRequest()
		{
			IsPlaying = true;
		}

		public void PauseRequest()
		{
			IsPlaying = false;
		}

		public void StopRequest()
		{
			IsPlaying = false;
		}
	}
}
