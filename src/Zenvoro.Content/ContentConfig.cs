/*
 * Content configuration node: a name, a content level, a platform, a path, load instructions and a
 * parent/child tree. The path is kept as one raw string. If it contains "://" it is a URL;
 * otherwise it is a relative path joined to an optional base directory. RelativeFilePath,
 * FullFilePath, Url and GetFullPath each derive their form from that string. The Parent setter,
 * AddChild and RemoveChild call one another so that both ends of every link stay in step. Cycles,
 * self-links and duplicate children are refused. ContentConfigLoadInstructions is a value copy of
 * the three optional load settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenvoro.Content
{
	using UObject = UnityEngine.Object;

	public class ContentConfig : IContentConfig, IContentConfigModifier
	{
		protected string name;
		protected int contentLevel;
		protected ContentPlatform platform;

		/// <summary>
		/// Holds either a full URL or a relative path; every accessor uses the "://" test to decide
		/// which.
		/// </summary>
		protected string rawPathStr;
		
		/// <summary>
		/// Stored without trailing slashes; SetBaseDirectory strips them.
		/// </summary>
		protected string baseDir;
		protected List<IContentConfig> children;
		protected IContentConfig parent;
		
		public ContentConfig ()
		{}

		/// <summary>
		/// Goes through SetUrl, which clears the base directory, so a plain path given here is
		/// relative to nothing.
		/// </summary>
		public ContentConfig (string name, string url)
		{
			SetName( name );
			SetUrl( url );
		}

		public ContentConfig (ContentConfig toCopy)
		{
			PerformCopy( toCopy );
		}

		/// <summary>
		/// Copies from any implementation. A ContentConfig is copied field by field; others are
		/// rebuilt from their public properties.
		/// </summary>
		public ContentConfig (IContentConfig toCopy)
		{
			if (toCopy is ContentConfig)
			{
				PerformCopy( (ContentConfig)toCopy );
			}
			else
			{
				SetName( toCopy.Name );

				if (toCopy.IsExplicitlyUrl)
				{
					SetUrl( toCopy.Url );
				}
				else
				{
					string baseDir = null;
					// Recovers the base directory from the full path. "assets/pack/a.xml" with
					// "pack/a.xml" gives "assets/", and SetPath strips that to "assets".
					string fullPath = toCopy.FullFilePath;
					if (!String.IsNullOrEmpty( fullPath ))
					{
						int startIdxOfRelPath = fullPath.LastIndexOf( toCopy.RelativeFilePath );
						if (startIdxOfRelPath != -1)
						{
							baseDir = fullPath.Substring( 0, startIdxOfRelPath );
						}
					}

					SetPath( toCopy.RelativeFilePath, baseDir );
				}

				SetPlatform( toCopy.Platform );
				SetContentLevel( toCopy.ContentLevel );
				SetInstructions( true, toCopy.Instructions );
				// Children are cloned, so the copy gets its own subtree.
				SetChildConfigs( true, toCopy.ChildConfigs );
				// Assigning Parent also registers this copy as a child of that parent.
				Parent = toCopy.Parent;
			}
		}

		/// <summary>
		/// Subclasses override this to report their kind.
		/// </summary>
		public virtual ContentType Type
		{
			get
			{
				return ContentType.Unknown;
			}
		}
		
		public virtual string Name
		{
			get{ return name; }
		}

		public virtual int ContentLevel
		{
			get{ return contentLevel; }
		}

		public virtual ContentPlatform Platform
		{
			get{ return platform; }
		}
		
		/// <summary>
		/// Only SetInstructions assigns this, from this class or a subclass.
		/// </summary>
		public virtual IContentConfigLoadInstructions Instructions
		{
			get;
			protected set;
		}
		
		public virtual IContentConfig[] ChildConfigs
		{
			// Returns a fresh array each time, empty rather than null when there are no children.
			get{ return children == null ? new IContentConfig[0] : children.ToArray(); }
		}
		
		/// <summary>
		/// Refuses its own value, this object, and any node already below this one, which would
		/// form a cycle. Otherwise it detaches from the old parent, then attaches to the new one.
		/// </summary>
		public virtual IContentConfig Parent
		{
			get
			{
				return parent;
			}
			set
			{
				// Tedium of parent checking killing me!!
				if (value == parent)
					return;
					
				if (value != null)
				{
					// Same as null, sorta...
					if (value == this)
						return;
					
					// a = value, b = this: is the proposed parent one of this node's descendants?
					if (ConfigIsChildOf( value, this, false))
						return;
				}
					
				IContentConfig oldParent = parent;
				parent = value;
				
				// RemoveChild on the old parent checks whether our Parent is still that parent. It
				// already points to the new value, so it does not call back into this setter.
				if (oldParent != null)
				{
					oldParent.RemoveChild( this );
				}
				if (parent != null)
				{
					// AddChild sets our Parent to this same value, which returns at once at the
					// equality check, so the recursion ends there.
					parent.AddChild( this );
				}
			}
		}

		/// <summary>
		/// Null for URLs and for an unset path.
		/// </summary>
		public virtual string RelativeFilePath
		{
			get
			{
				if (rawPathStr == null || rawPathStr.Contains("://"))
					return null;

				return rawPathStr;
			}
		}
		
		/// <summary>
		/// Base directory plus "/" plus path, or null for a URL.
		/// </summary>
		public virtual string FullFilePath
		{
			get
			{
				return CalculateFullPath( rawPathStr, baseDir, false );
			}
		}
		
		public virtual string Url
		{
			get
			{
				return CalculateURL( rawPathStr, baseDir );
			}
		}

		public virtual bool IsExplicitlyUrl
		{
			get
			{
				return !String.IsNullOrEmpty( rawPathStr ) && rawPathStr.Contains("://");
			}
		}

		/// <summary>
		/// Name, path, level and platform are copied as values. Parent is assigned through its
		/// setter, and instructions and children are deep-copied.
		/// </summary>
		void PerformCopy (ContentConfig toCopy)
		{
			name = toCopy.name;
			rawPathStr = toCopy.rawPathStr;
			baseDir = toCopy.baseDir;
			contentLevel = toCopy.contentLevel;
			platform = toCopy.platform;
			Parent = toCopy.Parent;
			SetInstructions( true, toCopy.Instructions );
			// Each child is cloned through the IContentConfig constructor, which copies its own
			// children in turn, so the whole subtree is duplicated.
			SetChildConfigs( true, toCopy.ChildConfigs );
		}
		
		public virtual void SetName (string name)
		{
			this.name = name;
		}
		
		public virtual void SetContentLevel (int contentLevel)
		{
			this.contentLevel = contentLevel;
		}
		
		/// <summary>
		/// A URL is stored as the raw path with no base directory.
		/// </summary>
		public virtual void SetUrl (string url)
		{
			SetBaseDirectory( null );
			SetRelativeFilePath( url );
		}

		public virtual void SetPlatform (ContentPlatform platform)
		{
			this.platform = platform;
		}
		
		public virtual void SetFullFilePath (string path)
		{
			SetPath( path, null );
		}
		
		public virtual void SetPath (string relativePath, string baseDir)
		{
			SetBaseDirectory( baseDir );
			SetRelativeFilePath( relativePath );
		}

		/// <summary>
		/// "data///" becomes "data", so path joining adds exactly one slash.
		/// </summary>
		public virtual void SetBaseDirectory (string dir)
		{
			baseDir = dir;
		
			// A little user-end data sanitation...
			while (!String.IsNullOrEmpty( baseDir ) && baseDir.EndsWith("/"))
			{
				baseDir = baseDir.Substring( 0, baseDir.Length - 1 );	
			}
		}

		public virtual void SetRelativeFilePath (string path)
		{
			rawPathStr = path;
		}

		/// <summary>
		/// Unlike FullFilePath, this returns a URL unchanged instead of null.
		/// </summary>
		public virtual string GetFullPath ()
		{
			return CalculateFullPath( rawPathStr, baseDir, true );
		}
		
		public virtual void SetInstructions (IContentConfigLoadInstructions toVal)
		{
			SetInstructions( false, toVal);
		}

		/// <summary>
		/// With copy set, a ContentConfigLoadInstructions snapshot is stored, so later changes to
		/// the source are not seen. A null value clears the instructions.
		/// </summary>
		public virtual void SetInstructions (bool copy, IContentConfigLoadInstructions toVal)
		{
			if (toVal != null)
			{
				if (copy)
				{
					// Boxing into the interface keeps the copied values in one boxed struct.
					toVal = new ContentConfigLoadInstructions(toVal);
				}
			}
			
			Instructions = toVal;
		}

		public virtual bool IsChildOf (IContentConfig config, bool immediate)
		{
			return ConfigIsChildOf( this, config, immediate );
		}

		/// <summary>
		/// Refuses null, this node, any ancestor of this node, and a child already listed. Returns
		/// true only when it links a new child.
		/// </summary>
		public virtual bool AddChild (IContentConfig config)
		{
			// Trivial
			if (config == null)
				return false;
			
			// We don't do reference equals here (unlike UObject)
			// because we want to prohibit these types of references
			if (config == this)
				return false;
			
			// TURTLES ALL THE WAY DOWN
			if (IsChildOf( config, false ))
				return false;

			// The list exists only while there is at least one child.
			if (children == null)
			{
				children = new List<IContentConfig>();
			}
			
			if (children.Contains( config ))
				return false;
				
			children.Add( config );
			// The child's Parent setter detaches it from any previous parent, then calls AddChild
			// here again. That call returns false at the Contains check.
			config.Parent = this;

			return true;
		}

		/// <summary>
		/// Returns whether the child was in the list. Also clears the child's Parent only if it
		/// still points here.
		/// </summary>
		public virtual bool RemoveChild (IContentConfig config)
		{
			if (config == null)
				return false;
				
			if (children == null)
				return false;
				
			bool success = children.Remove( config );
			// An emptied list goes back to null, which SetChildConfigs relies on to end its loop.
			if (children.Count == 0)
				children = null;
				
			// Setting the child's Parent to null calls back into RemoveChild. The child is already
			// gone from the list, so that call changes nothing.
			if (config.Parent == this)
				config.Parent = null;
				
			return success;
		}
		
		/// <summary>
		/// This function will remove all existing child refences
		/// and replace them with the supplied parameter(s)	
		/// </summary>
		/// <param name="childConfigs">Child configurations.</param>
		public virtual void SetChildConfigs (params IContentConfig[] childConfigs)
		{
			SetChildConfigs( false, childConfigs );
		}

		/// <summary>
		/// First empties the current list one element at a time, then adds the non-null entries
		/// through AddChild, so the same refusals apply.
		/// </summary>
		public virtual void SetChildConfigs (bool clone, params IContentConfig[] childConfigs)
		{
			while (children != null)
			{
				// If RemoveChild reports failure, the entry is dropped directly so the loop still
				// advances.
				if (!RemoveChild(children[0]))
				{
					children.RemoveAt( 0 );
					if (children.Count == 0)
						children = null;
				}
			}
			
			if (childConfigs != null)
			{
				for (int i = 0; i < childConfigs.Length; ++i)
				{
					if (childConfigs[i] != null)
					{
						// A clone is first placed under the source's own parent during copying;
						// AddChild then moves it here.
						AddChild( clone ? new ContentConfig( childConfigs[i] ) : childConfigs[i] );
					}
				}
			}
		}
		
		#region Utility functions
		/// <summary>
		/// ("a.xml", "data") gives "data/a.xml", and ("a.xml", null) gives "a.xml". A URL passes
		/// through only if allowURL is set, otherwise it gives null.
		/// </summary>
		protected string CalculateFullPath (string topLevelPath, string baseDirPath, bool allowURL)
		{
			if (topLevelPath == null)
				return topLevelPath;
			
			if (topLevelPath.Contains( "://" ))
			{
				return allowURL ?
					 topLevelPath :
					 null;
			}
			
			// An empty base directory adds no leading slash.
			return (!String.IsNullOrEmpty( baseDirPath ) ?
				baseDirPath + "/" :
				String.Empty) + topLevelPath;
		}

		protected string CalculateURL (string topLevelPath, string baseDirPath)
		{
			string url = (topLevelPath == null ?
				String.Empty :
				topLevelPath);
				
			if (!url.Contains( "://" ))
			{
				// Else, if we don't specify a fully qualified
				// Url address, (that is we're not referencing the internet)
				// then this'll be a file system reference; in which case we
				// add the base directory first
				if (!String.IsNullOrEmpty( baseDirPath ))
				{
					url = baseDirPath + "/" + url;
				}

				// .. and convert it to a friendly URL
				url = url.Replace( " ", "%20" );
				url = "file://" + url;
			}
			
			return url;
		}

		public override string ToString ()
		{
			return String.Format( "{0}\nname={1}\nrawPathStr={2}\nbaseDir={3}"
				, base.ToString()
				, name
				, rawPathStr
				, baseDir
			);
		}

		/// <summary>
		/// True when b is a's parent (immediate) or any ancestor of a; null on either side gives
		/// false.
		/// </summary>
		static bool ConfigIsChildOf (IContentConfig a, IContentConfig b, bool immediate)
		{
			if (a == null)
				return false;
			
			if (b == null)
				return false;

			// The immediate check compares only the direct parent reference.
			if (immediate)
				return a.Parent == b;
			
			// Walks up from a one parent at a time until the root.
			IContentConfig child = a;
			IContentConfig parent = child.Parent;
			while (parent != null)
			{
				if (b == parent)
					return true;

				child = parent;
				parent = child.Parent;
			}

			return false;
		}
		#endregion
	}

	/// <summary>
	/// Optional load settings, each null when not set.
	/// </summary>
	public struct ContentConfigLoadInstructions : IContentConfigLoadInstructions
	{
		/// <summary>
		/// A null source leaves all three settings null.
		/// </summary>
		public ContentConfigLoadInstructions (IContentConfigLoadInstructions other) : this()
		{
			if (other != null)
			{
				AutoLoad = other.AutoLoad;
				ActivateAfterLoad = other.ActivateAfterLoad;
				MaxNum = other.MaxNum;
			}
		}

		#region IContentConfigLoadInstructions implementation

		public bool? AutoLoad { get; set; }

		public bool? ActivateAfterLoad { get; set; }

		public int? MaxNum { get; set; }
		#endregion
	}
}
