/*
 * Provides a versioned manifest that lists animation clip infos and animation event data.
 */
using System.Collections.Generic;

namespace Zenvoro.Content
{
	public interface IAnimManifest
	{
		int ManifestVersion {get;}
		
		IEnumerable<IAnimInfo> AnimInfos {get;}
		IEnumerable<IAnimEventData> AnimEventInfos {get;}
	}

}
