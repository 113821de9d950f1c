/*
 * Declares callbacks for a scene viewer's lifecycle: creation, pending and finished destruction, a
 * switch or a failed switch with an error code, and scene UI load with an error string.
 */
namespace Zenvoro.Content.ARP {
	public delegate void SceneViewerCreated(ISceneViewer viewer, bool independent);
	public delegate void SceneViewerWillDestroy(ISceneViewer viewer, bool independent);
	public delegate void SceneViewerDestroyed(ISceneViewer viewer, bool independent);
	
	public delegate void SceneViewerSwitched(ISceneViewer viewer, bool newViewer);
	public delegate void SceneViewerSwitchFailed(ISceneViewer viewer, ViewerErrorCode error, string msg);
	
	public delegate void SceneUILoadedDelegate(string error);
}
