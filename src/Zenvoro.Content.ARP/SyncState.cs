/*
 * Bindable holder for the cache, unlock-code and remote-comparison state strings and the last
 * loaded channel ID. Reset nulls them all.
 */
using UnityEngine;
using Coherent.UI.Mobile.Binding;

namespace Zenvoro.Content.ARP
{
	[CoherentType(PropertyBindingFlags.All)]
	public struct SyncState
	{
		public string CurrentCacheStateJSON;
		public string CurrentUnlockCodeState;
		public string RemoteComparisonStateJSON;
		public string LastLoadedChannelID;

		public void Reset ()
		{
			CurrentCacheStateJSON = null;
			CurrentUnlockCodeState = null;
			RemoteComparisonStateJSON = null;
			LastLoadedChannelID = null;
		}
	}
}
