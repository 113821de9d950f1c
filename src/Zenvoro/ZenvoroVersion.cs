using System;
using UnityEngine;

namespace Zenvoro
{
	public static class ZenvoroVersion
	{
		private const string InstallGUIDKey = "zenvoro.install.guid";

		/// <summary>
		/// An id made on the first call and kept in PlayerPrefs, so it stays the same for this install.
		/// </summary>
		public static string GetUniqueInstallGUID()
		{
			string guid = PlayerPrefs.GetString(InstallGUIDKey, string.Empty);
			// An empty stored value counts as missing, so a new id is made and saved at once.
			if (string.IsNullOrEmpty(guid))
			{
				guid = Guid.NewGuid().ToString();
				PlayerPrefs.SetString(InstallGUIDKey, guid);
				PlayerPrefs.Save();
			}
			return guid;
		}
	}
}
