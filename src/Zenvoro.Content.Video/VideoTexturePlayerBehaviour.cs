/*
 * Simulates video playback without decoding frames: LoadVideo reads only the MP4 box tree for
 * duration and picture size, and Update advances a clock. Loading spans two calls, since LoadVideo
 * sets IsLoading (and Error on failure) and the next Update either marks the video ready, sets
 * VideoTexture and raises VideoReadyEvent, or only clears IsLoading when there was an error. Play,
 * pause and stop requests change flags and raise events, and OnDisable and OnEnable pause and
 * resume when PauseResumeOnEnable is set.
 */
using System;
using System.IO;
using UnityEngine;

namespace Zenvoro.Content.Video
{
  /// <summary>
  /// Plays a video file onto a texture: its state, events and timing. The duration and size come from the
  /// file's MP4 header; drawing frames is the renderer's work (PlayerType names it), so the texture holds
  /// the key frame when asked to.
  /// </summary>
  public class VideoTexturePlayerBehaviour : MonoBehaviour, I3DVideo
  {
    public string PlayerType;
    public bool PlayAutomatically;
    public string InitialVideoPath;
    public bool PauseResumeOnEnable;
    public bool Loop;
    public bool ApplyKeyFrameTex;
    public Texture2D KeyFrameTex;

    /// <summary>
    /// Seconds into the video, kept between 0 and VideoDuration by the setter and by Update.
    /// </summary>
    private float position;
    /// <summary>
    /// Set only when OnDisable paused a playing video, so OnEnable resumes that case and not a
    /// video the caller paused.
    /// </summary>
    private bool resumeOnEnable;

    public event VideoSequenceDelegate VideoReadyEvent = delegate {};
    public event VideoSequenceDelegate VideoStartedEvent = delegate {};
    public event VideoSequenceDelegate VideoPlayedEvent = delegate {};
    public event VideoSequenceDelegate VideoPausedEvent = delegate {};
    public event VideoSequenceDelegate VideoStoppedEvent = delegate {};
    public event VideoSequenceDelegate VideoFinishedEvent = delegate {};

    public string VideoPath { get; private set; }
    public bool IsLoading { get; private set; }
    public bool VideoReady { get; private set; }
    public bool VideoFinished { get; private set; }
    public string Error { get; private set; }
    public bool IsPlaying { get; private set; }
    public bool IsPaused { get; private set; }
    public bool IsStopped { get { return VideoReady && !IsPlaying && !IsPaused; } }
    public float VideoDuration { get; private set; }
    public int VideoWidth { get; private set; }
    public int VideoHeight { get; private set; }
    public float VideoAspectRatio { get { return VideoHeight == 0 ? 0f : (float)VideoWidth / VideoHeight; } }

    public Texture VideoTexture { get; set; }
    public bool TextureFlipX { get { return false; } }
    public bool TextureFlipY { get { return false; } }

    public float CurrentPlaybackPosition {
      get { return position; }
      set { position = Mathf.Clamp(value, 0f, VideoDuration); }
    }

    public float CurrentRelativePlaybackPosition {
      get { return VideoDuration > 0f ? position / VideoDuration : 0f; }
      set { CurrentPlaybackPosition = value * VideoDuration; }
    }

    public void LoadVideo(string atPath) {
      // Resets first so nothing from the previous video remains; if reading fails, Error stays set
      // and the next Update never marks the video ready.
      UnloadVideo();
      VideoPath = atPath;
      IsLoading = true;
      try {
        ReadMp4Header(atPath);
      } catch (Exception ex) {
        Error = "Failed to load video '" + atPath + "': " + ex.Message;
      }
    }

    public void UnloadVideo() {
      IsPlaying = IsPaused = VideoReady = VideoFinished = IsLoading = false;
      VideoPath = Error = null;
      VideoDuration = position = 0f;
      VideoWidth = VideoHeight = 0;
      VideoTexture = null;
    }

    public bool PlayRequest(bool canResume) {
      if (!VideoReady || IsPlaying) {
        return false;
      }
      // Resuming keeps the position only when paused; otherwise playback starts from 0, and both
      // the started and played events fire on every successful request.
      if (!canResume || !IsPaused) {
        position = 0f;
      }
      VideoFinished = false;
      IsPaused = false;
      IsPlaying = true;
      VideoStartedEvent();
      VideoPlayedEvent();
      return true;
    }

    public void PauseRequest() {
      if (IsPlaying) {
        IsPlaying = false;
        IsPaused = true;
        VideoPausedEvent();
      }
    }

    public void StopRequest() {
      if (IsPlaying || IsPaused) {
        IsPlaying = IsPaused = false;
        position = 0f;
        VideoStoppedEvent();
      }
    }

    void Update() {
      if (IsLoading) {
        // the file was read when asked; it is ready from the next frame, as a player's would be
        IsLoading = false;
        if (Error == null) {
          VideoReady = true;
          VideoTexture = ApplyKeyFrameTex ? KeyFrameTex : null;
          VideoReadyEvent();
          if (PlayAutomatically) {
            PlayRequest(false);
          }
        }
      } else if (IsPlaying) {
        position += Time.deltaTime;
        // Example: with a 10 s duration and Loop, 10.3 becomes 0.3; without Loop, or with a zero
        // duration, it stops at 10 and the finished event fires once because IsPlaying is cleared.
        if (position >= VideoDuration) {
          if (Loop && VideoDuration > 0f) {
            position %= VideoDuration;
          } else {
            position = VideoDuration;
            IsPlaying = false;
            VideoFinished = true;
            VideoFinishedEvent();
          }
        }
      }
    }

    void OnEnable() {
      if (PauseResumeOnEnable && resumeOnEnable) {
        resumeOnEnable = false;
        PlayRequest(true);
      }
    }

    void OnDisable() {
      if (PauseResumeOnEnable && IsPlaying) {
        resumeOnEnable = true;
        PauseRequest();
      }
    }

    // The duration (movie header 'mvhd') and the picture size (first video track header 'tkhd') of an MP4 file.
    private void ReadMp4Header(string path) {
      byte[] data = File.ReadAllBytes(path);
      bool foundMovie = false;
      ReadBoxes(data, 0, data.Length, ref foundMovie);
      if (!foundMovie) {
        throw new FormatException("not an MP4 file");
      }
    }

    private void ReadBoxes(byte[] data, int start, int end, ref bool foundMovie) {
      int at = start;
      // Walks sibling boxes between start and end; each begins with a 4-byte big-endian size and a
      // 4-byte type, where size 1 means a 64-bit size follows and 0 means the box runs to end.
      while (at + 8 <= end) {
        long size = ReadUInt(data, at);
        string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
        int header = 8;
        if (size == 1 && at + 16 <= end) {
          size = (long)((ulong)ReadUInt(data, at + 8) << 32 | ReadUInt(data, at + 12));
          header = 16;
        } else if (size == 0) {
          size = end - at;
        }
        // A size smaller than its header or running past end stops the walk at that box.
        if (size < header || at + size > end) {
          return;
        }
        int body = at + header;
        // The first body byte is the full-box version; version 1 uses 64-bit times, which moves
        // the later fields.
        bool v1 = body < end && data[body] == 1;
        if (type == "moov" || type == "trak") {
          // Only moov and trak are entered, since mvhd sits in moov and tkhd in each trak.
          ReadBoxes(data, body, (int)(at + size), ref foundMovie);
        } else if (type == "mvhd") {
          uint timeScale = ReadUInt(data, body + (v1 ? 20 : 12));
          ulong duration = v1 ? ((ulong)ReadUInt(data, body + 24) << 32 | ReadUInt(data, body + 28)) : ReadUInt(data, body + 16);
          VideoDuration = timeScale == 0 ? 0f : (float)((double)duration / timeScale);
          foundMovie = true;
        } else if (type == "tkhd" && VideoWidth == 0) {
          // Width and height are 16.16 fixed-point, so shifting right by 16 keeps whole pixels,
          // e.g. 0x05000000 gives 1280; the first track with a nonzero width is the one used.
          int sizeAt = body + (v1 ? 88 : 76);
          VideoWidth = (int)(ReadUInt(data, sizeAt) >> 16);
          VideoHeight = (int)(ReadUInt(data, sizeAt + 4) >> 16);
        }
        at += (int)size;
      }
    }

    private static uint ReadUInt(byte[] data, int at) {
      return (uint)(data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]);
    }
  }
}
