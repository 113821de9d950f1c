using UnityEngine;
using System;

using System.IO;

namespace Zenvoro.Content
{
	public class ARPCoherentPatch : MonoBehaviour
	{

		void Awake ()
		{
			ApplyPatch( GetComponent<CoherentUIView>() );
			// Destroy(this) removes only this component, leaving the GameObject and the view in
			// place.
			Destroy( this );
		}

		void ApplyPatch (CoherentUIView toView)
		{
			if (toView == null)
				return;

			string page = toView.Page;
			string newPage = page;

			// Pages that do not start with this scheme and folder pass through unchanged.
			if (page.StartsWith( "coui://uiresources" ))
			{
				string uiResDir = null;
				if (Application.isEditor)
				{
					// In the editor, the folder comes from a PlayerPrefs entry resolved against
					// the Assets path. If that entry is empty, the page is left alone.
					string editorResPath = PlayerPrefs.GetString( "CoherentUIResources" );
					if (!string.IsNullOrEmpty( editorResPath ))
					{
						uiResDir = Path.Combine( Application.dataPath, editorResPath );
					}
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					// On iOS, the folder is a sibling of the streaming assets directory.
					uiResDir = Path.Combine( Application.streamingAssetsPath, "../uiresources" );
				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					uiResDir = ARPAndroidCoherentInstaller.InstallDir;
				}
				else
				{
					// Any other player platform throws here, so Awake ends before Destroy runs.
					throw new NotImplementedException( "We need to work out where coherent stores it's data on: " + Application.platform );
				}

				if (!string.IsNullOrEmpty( uiResDir ))
				{
					string fullUIResDir = Path.GetFullPath( uiResDir );
					newPage = "file://" + fullUIResDir + page.Substring( "coui://uiresources".Length );
				}
			}

			// The view is written to and logged only when the address actually changed.
			if (page != newPage)
			{
				Debug.Log( "ARPCoherentPatch.ApplyPatch: " + newPage + "\nPreviously: " + page );
				toView.Page = newPage;
			}
		}
	}
}
