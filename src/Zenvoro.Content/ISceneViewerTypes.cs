namespace Zenvoro.Content
{
	/// <summary>
	/// A viewer that shows nothing: the garbage bin for stray tracking images.
	/// </summary>
	public interface ISceneViewer_Empty : ISceneViewer
	{
	}

	/// <summary>
	/// A viewer that shows the scene through a camera of its own.
	/// </summary>
	public interface ISceneViewer_StandardCamera : ISceneViewer
	{
	}

	/// <summary>
	/// A viewer that shows the scene on the markers Vuforia tracks.
	/// </summary>
	public interface ISceneViewer_Vuforia : ISceneViewer
	{
	}
}
