using belmevel.Internal;

namespace Zenvoro.Content
{
	public interface ILoadedChannel
	{
		//Name of channel
		string ChannelName {get;}
					
		//Channel entry info
		IChannelDBEntry ChannelEntry {get;}
		
		//Channel manifest
		IContentManifest ChannelManifest {get;}
		
		//enumerate the ARPs for this channel...
		string[] ARPNames {get;}
		
		
		/// <summary>
		/// Takes a name from ARPNames and returns the manifest for that ARP.
		/// </summary>
		IContentManifest ManifestForARP(string arpName);
		
	}
}
