/*
 * Declares a scene player that is shown or hidden on request and exposes its scene name. It raises
 * events when its visibility changes and when scene content is interacted with.
 */
namespace Zenvoro.Content
{
	public delegate void ARPScenePlayerVisibilityChangedDelegate(IARPScenePlayer player, bool isVisible);
	public delegate void ARPScenePlayerAnimationDelegate(string animName);
	public delegate void ARPScenePlayerShutdownRequestDelegate();
	public interface IARPScenePlayer
	{
		event ARPScenePlayerVisibilityChangedDelegate VisibilityChangedEvent;
		
		event SceneContentInteractionDelegate SceneContentInteractionEvent;
		
		string SceneName {get;}
		
		void Show();
		void Hide();
		
		bool IsShown {get;}
		
	}

}
