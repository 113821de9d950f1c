/*
 * Lazily creates one shared ServerAuth and returns it either as the read-only view or as the
 * controller. Both views are the same object, so changes made through the controller show up in
 * AuthPrefs.
 */
namespace belmevel.Internal
{
	public class ServerAuthManager
	{
		private static ServerAuth cachedAuthPrefs = null;

		public static IServerAuth AuthPrefs
		{
			get
			{
				if (cachedAuthPrefs == null)
				{
					cachedAuthPrefs = new ServerAuth();
				}
				return cachedAuthPrefs;
			}
		}

		public static IServerAuthController GetAuthPrefsController()
		{
			return AuthPrefs as IServerAuthController;
		}
	}
}
