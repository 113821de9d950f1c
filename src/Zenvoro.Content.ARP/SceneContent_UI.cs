namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A scene UI page shown in the page view (LoadOp_SceneUI) and the bridge it talks through; the page unloads it
	/// (UnloadOp_SceneUI).
	/// </summary>
	public class SceneContent_SceneUI : SceneContent, ISceneContent_SceneUI
	{
		public SceneContent_SceneUI(string url, IARPCoherentBridge webBridge)
		{
			Url = url;
			WebBridge = webBridge;
		}
		
		/// <summary>
		/// Private setters: both values are fixed once constructed.
		/// </summary>
		public string Url {get; private set;}
		public IARPCoherentBridge WebBridge {get; private set;}
		
		//the page is told to unload the scene UI
		public override IContentUnloadOp GetUnloadOp()
		{
			return new UnloadOp_SceneUI(this);
		}
	}
	
	/// <summary>
	/// A channel UI page shown in the page view (LoadOp_ChannelUI).
	/// </summary>
	public class SceneContent_ChannelUI : SceneContent, ISceneContent_ChannelUI
	{
		/// <summary>
		/// GetUnloadOp isn't overridden here, so a channel UI uses the base unload op, unlike the
		/// scene UI.
		/// </summary>
		public SceneContent_ChannelUI(string url)
		{
			Url = url;
		}
		
		public string Url {get; private set;}
	}
}
