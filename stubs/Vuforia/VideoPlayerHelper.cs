// Part of the stand-in for the Vuforia SDK: VideoPlayerHelper, the video playback sample class (in the global
// namespace, as the sample ships it). The app only names the type.
public class VideoPlayerHelper
{
}
