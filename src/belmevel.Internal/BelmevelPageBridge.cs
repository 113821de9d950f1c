/*
 * Stores and checks downloaded HTML page bundles in a file-system data store rooted under Unity's
 * temporary cache path, with shortcuts for two fixed page ids, "prelanding" and "landing". Every
 * operation goes through PageDB, which builds the store and sets its root directory on first use.
 * A page counts as present only when the store reports files for its id and that directory also
 * holds a default.html. Stored cache times let callers decide whether a newer copy must be
 * fetched, and they are compared in UTC at whole-second precision.
 */
using System;
using System.IO;
using UnityEngine;

namespace belmevel.Internal
{
    public class BelmevelPageBridge
    {
		#region Variables

        /// <summary>
        /// Stays null until PageDB first runs, then holds the one store that every call on this
        /// instance uses.
        /// </summary>
        Brilarex.Data.FileSystemDataBridge<IBelmevelPage, BelmevelPage> cachedPageDB;

		#endregion

		#region Properties

		Brilarex.Data.FileSystemDataBridge<IBelmevelPage, BelmevelPage> PageDB
		{
			get
			{
				if (cachedPageDB == null)
				{
					cachedPageDB = new Brilarex.Data.FileSystemDataBridge<IBelmevelPage, BelmevelPage>();
					// The root becomes "<temporaryCachePath>/data/pages", one level below RootDir.
					cachedPageDB.DataBaseRootDir = string.Format("{0}/{1}", RootDir, "pages");
				}
				return cachedPageDB;
			}
		}

		string RootDir
		{
			get
			{
				return Application.temporaryCachePath + "/data";
			}
		}

		string id_PreLanding
		{
			get
			{
				return "prelanding";
			}
		}

		string id_Landing
		{
			get
			{
				return "landing";
			}
		}
		
		#endregion

		#region Pre-Landing Page

		public string GetPreLandingPageID()
        {
	        return id_PreLanding;
        }

		public bool HasPreLandingPageFiles()
		{
			return HasPageFiles(id_PreLanding);
		}

		public string GetPreLandingPageDir()
		{
			return GetPageDir(id_PreLanding);
		}

		public bool SetPreLandingPageFiles(string dir, bool copy)
		{
			return SetPageFiles(id_PreLanding, dir, copy);
		}

		public void ClearPreLandingPageFiles()
		{
			ClearPageFiles(id_PreLanding);
		}
		
		#endregion

		#region Landing Page

		public string GetLandingPageID()
        {
	        return id_Landing;
        }

		public bool HasLandingPageFiles()
		{
			return HasPageFiles(id_Landing);
		}

		public string GetLandingPageDir()
		{
			return GetPageDir(id_Landing);
		}

		public bool SetLandingPageFiles(string dir, bool copy)
		{
			return SetPageFiles(id_Landing, dir, copy);
		}

		public void ClearLandingPageFiles()
		{
			ClearPageFiles(id_Landing);
		}
		
		#endregion

		#region Page

		/// <summary>
		/// Returns false at the first failing check: the store has no files for the id, the
		/// directory path is empty, or default.html is missing from it.
		/// </summary>
		public bool HasPageFiles(string id)
		{
			if (!PageDB.HasFiles(id))
			{
				return false;
			}

			string path = GetPageDir(id);
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			string defaultPath = string.Format("{0}/{1}", path, "default.html");
			if (!File.Exists(defaultPath))
			{
				return false;
			}

			return true;
		}

		public string GetPageDir(string id)
		{
			return PageDB.GetDataDirectory(id);
		}

		public bool SetPageFiles(string id, string dir, bool copy)
		{
			// The copy flag is passed through unchanged; the downloader passes false when moving a
			// freshly unpacked folder in.
			return PageDB.SetFilesFromDirectory(id, string.Empty, copy, dir);
		}

		public void SetPageCacheTimeUTC(string id, DateTime time)
		{
			PageDB.SetCacheTime(id, time);
		}

		public DateTime? GetPageCacheTimeUTC(string id)
		{
			return PageDB.GetCacheTimeUTC(id);
		}
		
		/// <summary>
		/// Returns true when the stored cache time is at or after other, so a page is stale only
		/// when other is strictly newer. It also returns false when the id is unknown or has no
		/// cache time.
		/// </summary>
		public bool CacheTimeIsUpToDate(string id, DateTime other)
		{
			if (!PageDB.HasID(id))
			{
				return false;
			}

			DateTime cacheTime;
			DateTime? cacheTimeVal = GetPageCacheTimeUTC(id);
			if (cacheTimeVal == null)
			{
 				return false;
			}
			cacheTime = cacheTimeVal.Value;
			
			DateTime curTime = other;
			if (curTime.Kind != DateTimeKind.Utc)
			{
				curTime = curTime.ToUniversalTime();
			}
			if (cacheTime.Kind != DateTimeKind.Utc)
			{
				cacheTime = cacheTime.ToUniversalTime();
			}


			// Sub-second ticks are cut from both values so a time that lost its fraction in a text
			// round trip, such as the "r" format, still compares equal. Example: stored
			// 12:00:05.000 and other 12:00:05.700 both become 12:00:05, so the result is true.
			curTime = curTime.AddTicks(- (curTime.Ticks % TimeSpan.TicksPerSecond));
			cacheTime = cacheTime.AddTicks(- (cacheTime.Ticks % TimeSpan.TicksPerSecond));

			return curTime <= cacheTime;
		}

		public void ClearPageFiles(string id)
		{
			PageDB.DropFiles(id);
		}
		
		#endregion

	}
}
