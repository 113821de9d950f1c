/*
 * Produces one JSON object for a viewer. Its top-level fields come from a SimpleJSONObject, and
 * each named controller adds a nested object under its own key. The typed properties and the
 * indexer all read and write that top-level object. The merged string is cached and rebuilt when
 * the cache is empty, the top-level object is dirty or any controller is dirty. Generating the
 * string also clears those dirty flags, because each child's GetJSONString is called.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
	public class ViewerState : IJSONStringGenerator
	{
		/// <summary>
		/// Null or empty means the merged JSON must be rebuilt.
		/// </summary>
		string generatedJSONStr;
		
		
		/// <summary>
		/// Controllers are keyed by name; each key becomes a field holding that controller's
		/// object.
		/// </summary>
		Dictionary<string, SimpleJSONObject> viewerControllers = new Dictionary<string, SimpleJSONObject>();
		SimpleJSONObject jsonObj = new SimpleJSONObject();


		public ViewerState ()
		{
		}

		#region IJSONStringGenerator implementation
		public bool JSONStringUpdated
		{
			get
			{
				if (String.IsNullOrEmpty( generatedJSONStr ))
					return true;

				if (jsonObj.Dirty)
					return true;

				// Any dirty controller makes the cached string stale.
				if (viewerControllers.Count > 0)
				{
					KeyValuePair<string, SimpleJSONObject> kvp;
					var keyValPairEnumRef = viewerControllers.GetEnumerator();
					while (keyValPairEnumRef.MoveNext())
					{
						kvp = keyValPairEnumRef.Current;

						if (kvp.Value.Dirty)
							return true;
					}
				}

				return false;
			}
		}

		public SimpleJSONObject JSONObj
		{
			get{ return jsonObj; }
		}

		public object this[string key]
		{
			get{ return jsonObj[key]; }
			set{ jsonObj[key] = value; }
		}

		public string Type
		{
			get { return jsonObj["Type"] as string; }
			set { jsonObj["Type"] = value; }
		}

		public string Name
		{
			get { return jsonObj["Name"] as string; }
			set { jsonObj["Name"] = value; }
		}

		/// <summary>
		/// The value is stored as a boxed bool, so the as-cast reads it back; a missing key gives
		/// null.
		/// </summary>
		public bool? IsPrimary
		{
			get { return jsonObj["IsPrimary"] as bool?; }
			set { jsonObj["IsPrimary"] = value; }
		}

		/// <summary>
		/// A float stored here reads back correctly. A value of another numeric type under the same
		/// key reads as null.
		/// </summary>
		public float? Bearing
		{
			get { return jsonObj["Bearing"] as float?; }
			set { jsonObj["Bearing"] = value; }
		}

		public string Trigger
		{
			get { return jsonObj["Trigger"] as string; }
			set { jsonObj["Trigger"] = value; }
		}

		/// <summary>
		/// An empty key gives null. A missing key gives null unless createIfNotFound, in which case
		/// a new empty controller is created.
		/// </summary>
		public SimpleJSONObject ControllerJSON (string key, bool createIfNotFound = true)
		{
			if (String.IsNullOrEmpty( key ))
				return null;
			
			if (viewerControllers.ContainsKey( key ))
			{
				return viewerControllers[key];
			}
			else if (createIfNotFound)
			{
				viewerControllers[key] = new SimpleJSONObject();
				// A new controller starts clean, so the cache is cleared directly to force its key
				// into the next output.
				generatedJSONStr = null;
				return viewerControllers[key];
			}
			return null;
		}

		public string GetJSONString ()
		{
			if (JSONStringUpdated)
			{
				// The top-level object's string is parsed again so the controller objects can be
				// added beside its fields.
				JSONObject jObj = new JSONObject( jsonObj.GetJSONString() );
				
				KeyValuePair<string, SimpleJSONObject> kvp;
				var vCJEnumRef = viewerControllers.GetEnumerator();
				while (vCJEnumRef.MoveNext())
				{
					kvp = vCJEnumRef.Current;
					// Each controller's GetJSONString call also clears that controller's dirty
					// flag.
					jObj.AddField( kvp.Key, new JSONObject( kvp.Value.GetJSONString() ) );
				}
				
				generatedJSONStr = jObj.Print( false );
			}
			return generatedJSONStr;
		}

		/// <summary>
		/// Clears only the top-level fields; the controllers and their values remain.
		/// </summary>
		public void Reset ()
		{
			jsonObj.Reset();
		}
		#endregion
	}
}
