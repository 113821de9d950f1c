/*
 * Exposes a video player helper, the texture it renders to and the video path it plays.
 */
using UnityEngine;

namespace Zenvoro.AR.QCAR.Video
{
	public interface IVuforiaVideoLoader
	{
		VideoPlayerHelper VuforiaPlayer {get;}
		Texture VideoTex {get;}
		string VideoPath {get;}
	}
}
