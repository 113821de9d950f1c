/*
 * Gives static access to the shared server auth controller and keeps its unlock code stored in
 * PlayerPrefs. The first access fetches the controller and restores the stored code. Every later
 * set writes to both the controller and PlayerPrefs and saves right away.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class ARPAuthHelper
	{
		private static IServerAuthController cachedAuthPrefs = null;

		public static IServerAuth AuthPrefs { get { return AuthController; } }
		private static IServerAuthController AuthController
		{
			get
			{
				if (cachedAuthPrefs == null)
				{
					cachedAuthPrefs = ServerAuthManager.GetAuthPrefsController();
					// This runs after the field is assigned, so the AuthController read inside
					// SetUnlockCode returns the cached instance instead of re-entering this
					// branch.
					InitFromCache();
				}
				return cachedAuthPrefs;
			}
		}

		public static void SetUnlockCode(string toCode)
		{
			AuthController.UnlockCode = toCode;
			SetCachedUnlockCode(toCode);
		}
		public static string GetUnlockCode()
		{
			return AuthPrefs.UnlockCode;
		}

		private static void InitFromCache()
		{
			SetUnlockCode(GetCachedUnlockCode());
		}
		private static void SetCachedUnlockCode(string toCode)
		{
			PlayerPrefs.SetString("belmevel.prefs.uc", toCode);
			PlayerPrefs.Save();
		}
		private static string GetCachedUnlockCode()
		{
			return PlayerPrefs.GetString("belmevel.prefs.uc", string.Empty);
		}
	}
}
