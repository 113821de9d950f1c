/*
 * Splits video playback into two views. The read-only status view has lifecycle events and queries
 * for state, position and size. The controllable video loads, plays, pauses and stops. Only IVideo
 * declares the two position properties with setters, so callers holding just the status view
 * cannot move playback.
 */
namespace Zenvoro.Content.Video
{
  public delegate void VideoSequenceDelegate();

  public interface IVideoStatus {
    event VideoSequenceDelegate VideoReadyEvent;
    
    event VideoSequenceDelegate VideoStartedEvent;

    event VideoSequenceDelegate VideoPlayedEvent;

    event VideoSequenceDelegate VideoPausedEvent;

    event VideoSequenceDelegate VideoStoppedEvent;
    
    event VideoSequenceDelegate VideoFinishedEvent;

  	string VideoPath { get; }

  	bool IsLoading { get; }

  	bool VideoReady { get; }

  	bool VideoFinished { get; }

  	string Error { get; }

  	bool IsPlaying { get; }

  	bool IsPaused { get; }

  	bool IsStopped { get; }

  	float VideoDuration { get; }

  	float CurrentPlaybackPosition { get; }

  	float CurrentRelativePlaybackPosition { get; }

  	int VideoWidth { get; }

  	int VideoHeight { get; }

  	float VideoAspectRatio { get; }
  }

  public interface IVideo : IVideoStatus {
    void LoadVideo(string atPath);

    void UnloadVideo();
    
    bool PlayRequest(bool canResume);
    
    void PauseRequest();
  
    void StopRequest();

    /// <summary>
    /// Redeclared with a setter, hiding the getter-only status property of the same name.
    /// </summary>
    float CurrentPlaybackPosition { get; set; }

    float CurrentRelativePlaybackPosition { get; set; }
  }
}
