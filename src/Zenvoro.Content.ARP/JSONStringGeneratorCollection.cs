/*
 * Lists child JSON generators and joins their output into one JSON array string, which is cached.
 * The cache is rebuilt when any method that changes the list clears it, or when any child reports
 * new output. List changes go through Add, Remove, GetOrNew or the Generators setter, each of
 * which calls SetDirty. Changes made inside a child through UpdateValue do not clear the cache;
 * they only show up through that child's JSONStringUpdated flag. GetJSONString is the only place
 * the cache is filled.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenvoro.Content.ARP
{
	// Note this is basically a List<T>, with the extra processing
	// logic to cache the necessary JSON string
	public class JSONStringGeneratorCollection : JSONStringGeneratorCollection<IJSONStringGenerator>
	{

	}

	/// <summary>
	/// T_JSONStringGenerator is constrained to IJSONStringGenerator so each item can report
	/// JSONStringUpdated and produce its own string.
	/// </summary>
	public class JSONStringGeneratorCollection<T_JSONStringGenerator>
		where T_JSONStringGenerator : IJSONStringGenerator
	{
		protected List<T_JSONStringGenerator> generators = new List<T_JSONStringGenerator>();
		/// <summary>
		/// Null means "must regenerate"; SetDirty and the initial state both rely on this.
		/// </summary>
		protected string generatedJSON;

		public JSONStringGeneratorCollection ()
		{}

		#region T_Jsg<T_JSONStringGenerator> generators logic

		public List<T_JSONStringGenerator> Generators
		{
			// Returns a copy, so adding to or removing from the returned list does not reach the
			// collection or dirty the cache.
			get{ return new List<T_JSONStringGenerator>( generators ); }
			// Stores the given list by reference, not a copy; a null value becomes an empty list.
			set
			{
				generators = value ?? new List<T_JSONStringGenerator>();
				SetDirty();
			}
		}

		public void Add ( T_JSONStringGenerator item )
		{
			generators.Add( item );
			SetDirty();
		}

		public bool Remove ( T_JSONStringGenerator item )
		{
			bool success = generators.Remove( item );
			if (success)
				SetDirty();

			return success;
		}

		/// <summary>
		/// Removes only the first item that matches, unlike RemoveAll.
		/// </summary>
		public bool Remove (Predicate<T_JSONStringGenerator> match)
		{
			int findIdx = generators.FindIndex( match );
			if (findIdx != -1)
			{
				generators.RemoveAt( findIdx );
				SetDirty();
				return true;
			}
			return false;
		}

		public int RemoveAll (Predicate<T_JSONStringGenerator> match)
		{
			int removed = generators.RemoveAll( match );
			if (removed > 0)
				SetDirty();

			return removed;
		}

		public T_JSONStringGenerator Find (Predicate<T_JSONStringGenerator> match)
		{
			return generators.Find( match );
		}

		/// <summary>
		/// Creates an item and appends it only when none matches; the returned item is then the
		/// last one in the list.
		/// </summary>
		public T_JSONStringGenerator GetOrNew (Predicate<T_JSONStringGenerator> match, Func<T_JSONStringGenerator> createLogic)
		{
			int findIdx = generators.FindIndex( match );
			if (findIdx == -1)
			{
				generators.Add( createLogic() );
				findIdx = generators.Count - 1;
				SetDirty();
			}
			return generators[findIdx];
		}

		public bool Contains (Predicate<T_JSONStringGenerator> match)
		{
			return generators.FindIndex( match ) != -1;
		}

		/// <summary>
		/// Runs updateLogic on every match and returns how many matched. It does not call SetDirty.
		/// </summary>
		public int UpdateValue (Predicate<T_JSONStringGenerator> match, Action<T_JSONStringGenerator> updateLogic)
		{
			int foundCount = 0;
			for (int i = 0; i < generators.Count; ++i)
			{
				if (match(generators[i]))
				{
					updateLogic( generators[i] );
					++foundCount;
				}
			}
			return foundCount;
		}

		#endregion

		#region IJSONStringGenerator implementation
		/// <summary>
		/// True when there is no cache yet, or when any child reports new output. The children are
		/// checked on every call.
		/// </summary>
		public bool JSONStringUpdated
		{
			get
			{
				if (generatedJSON == null)
					return true;
				
				for (int i = 0; i < generators.Count; ++i)
				{
					if (generators[i].JSONStringUpdated)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Children that return null or empty are skipped. For outputs "{a}", "", "{b}" the result
		/// is "[{a},{b}]".
		/// </summary>
		public string GetJSONString ()
		{
			if (JSONStringUpdated)
			{
				if (generators.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append( '[' );
					for (int i = 0; i < generators.Count; ++i)
					{
						string nameValueJSON = generators[i].GetJSONString();
						if (!String.IsNullOrEmpty( nameValueJSON ))
						{
							// A length above 1 means something follows the '[', so a separator is
							// needed.
							if (sb.Length > 1)
								sb.Append( ',' );

							sb.Append( nameValueJSON );
						}
					}
					sb.Append( ']' );
					generatedJSON = sb.ToString();
				}
				else
				{
					// An empty list still gives a valid empty JSON array instead of null.
					generatedJSON = "[]";
				}
			}
			return generatedJSON;
		}
		#endregion

		protected void SetDirty ()
		{
			generatedJSON = null;
		}
	}
}
