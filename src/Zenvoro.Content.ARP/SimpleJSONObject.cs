/*
 * Key/value store that serialises itself to a JSON object string and caches the result behind a
 * dirty flag. Writers go through SetValue, RemoveValue or the Dic setter, and each of them marks
 * the store dirty only on a real change. GetJSONString rebuilds the string only when the store is
 * dirty or forced, and it clears the flag when it does. Numbers and booleans are emitted as JSON
 * primitives, nested JSONObject values as-is, and everything else as strings. Callers such as
 * ViewerState poll Dirty to decide whether their own cached output is stale.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
	public class SimpleJSONObject
	{
		string jsonStr;
		bool dirty;
		Dictionary<string, object> dic;
		
		/// <summary>
		/// The set of primitive numeric types that GenerateJSONString writes as JSON numbers
		/// instead of strings.
		/// </summary>
		HashSet<Type> numericTypes;
		
		
		public SimpleJSONObject ()
		{
			// With an empty cache and no dirty flag, a new object returns an empty string, not
			// "{}", until a value is set.
			jsonStr = String.Empty;
			dic = new Dictionary<string, object>();
			numericTypes = new HashSet<Type>(){
				typeof(int), typeof(double), typeof(decimal),
				typeof(long), typeof(short), typeof(sbyte),
				typeof(byte), typeof(ulong), typeof(ushort),
				typeof(uint), typeof(float)
			};
		}

		public Dictionary<string, object> Dic
		{
			get
			{
				// Returns a copy, so editing it does not change the store or set dirty.
				return new Dictionary<string, object>( dic ); 
			}
			set
			{
				// Assigning null or an empty dictionary while already empty changes nothing and
				// leaves dirty unset.
				if (dic.Count == 0)
				{
					if (value == null || value.Count == 0)
					{
						return;
					}
				}

				// Otherwise the given dictionary is kept by reference and null is replaced by an
				// empty one.
				dic = value ?? new Dictionary<string, object>();
				dirty = true;
			}
		}
		
		public bool Dirty
		{
			get{ return dirty; }
		}

		public object this[string key]
		{
			get { return GetValue( key ); }
			set { SetValue( key, value ); }
		}

		public bool HasValue (string forKey)
		{
			if (String.IsNullOrEmpty( forKey ))
				return false;

			if (dic.Count == 0)
				return false;
			
			return dic.ContainsKey( forKey );
		}

		public object GetValue (string forKey)
		{
			if (!HasValue( forKey ))
				return null;

			return dic[forKey];
		}

		/// <summary>
		/// Null or empty keys are ignored.
		/// </summary>
		public void SetValue (string key, object val)
		{
			if (String.IsNullOrEmpty( key ))
				return;
				
			if (dic.ContainsKey( key ))
			{
				object prevVal = dic[ key ];
				// We want to be sure the updated value does actually differ
				// from what's previously in our dictionary because failing
				// to take this into account can lead to the JSON string always
				// being considered out of date. (Wasted resources at the worst;
				// bugs that are hard to detect & trace at the potentail worse)
				if (prevVal == val)
					return; // Same reference
				// Boxed values are different references, so value equality is needed. Setting 5
				// when 5 is already stored returns here and leaves dirty unset.
				if (prevVal != null && prevVal.Equals( val ))
					return; // We have an equal value, so don't waste resources 
			}
				
			dic[ key ] = val;
			dirty = true;
		}

		/// <summary>
		/// Returns true and sets dirty only when the key existed.
		/// </summary>
		public bool RemoveValue (string key)
		{
			if (dic.Count == 0)
				return false;
			
			if (dic.Remove( key ))
			{
				dirty = true;
				return true;
			}

			return false;
		}

		public override string ToString ()
		{
			return GetJSONString();
		}

		public string GetJSONString ()
		{
			return GetJSONString( false );
		}

		/// <summary>
		/// Clears dirty before regenerating, so a second call returns the same cached string.
		/// </summary>
		public string GetJSONString (bool forceGenerate)
		{
			if (dirty || forceGenerate)
			{
				dirty = false;
				jsonStr = GenerateJSONString();
			}
			return jsonStr;
		}
		
		/// <summary>
		/// Goes through the Dic setter, so an already empty store stays clean.
		/// </summary>
		public void Reset ()
		{
			Dic = null;
		}

		/// <summary>
		/// Keys keep the dictionary's enumeration order, and null values become JSON null.
		/// </summary>
		string GenerateJSONString ()
		{
			JSONObject generatedObj = new JSONObject();
			
			foreach (var kvp in dic)
			{
				object val = kvp.Value;
				JSONObject jsonVal = null;
				
				if (val == null)
				{
					jsonVal = JSONObject.nullJO;
				}
				else
				{
					Type valType = val.GetType();
					if (TypeIsNumeric( valType ))
					{
						// Every numeric type is converted to single-precision float before output.
						jsonVal = new JSONObject( Convert.ToSingle( val ) );
					}
					else if (valType == typeof( bool ))
					{
						jsonVal = new JSONObject( (bool)val );
					}
					else if (valType == typeof( JSONObject ))
					{
						// An existing JSONObject is nested as a sub-object rather than quoted.
						jsonVal = (JSONObject)val;
					}
					else
					{
						// Any other type falls back to its ToString() text, written as a JSON
						// string.
						jsonVal = JSONObject.CreateStringObject( val.ToString() );
					}
				}

				generatedObj.AddField(kvp.Key, jsonVal);
			}
			
			return generatedObj.Print( false );
		}

		/// <summary>
		/// Reference types are rejected first; a Nullable wrapper is unwrapped before the lookup.
		/// </summary>
		bool TypeIsNumeric (Type t)
		{
			if (!t.IsValueType)
				return false;

			t = Nullable.GetUnderlyingType( t ) ?? t;

			return numericTypes.Contains( t );
		}
	}
}
