/*
 * Try methods return whether the text was read and leave the type's default on failure, while
 * GetInt and GetBool return the caller's default instead. TryImportObject<T> sends the text, by
 * target type, to the bool, int, float, enum or comma-list reader.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace Zenvoro.Misc
{
	/// <summary>
	/// Reads values from their text form, whatever the machine's culture: bools as true/false (any case) or 1/0,
	/// numbers as invariant-culture numbers, enums by name (any case), Vector2/3/4 as comma-separated numbers,
	/// a Quaternion as three Euler angles or as x,y,z,w, and a Color as r,g,b or r,g,b,a.
	/// </summary>
	public static class StringConverter
	{
		public static bool TryImportBool (string str, out bool val)
		{
			// Trimmed first, so " 1 " counts as true. Null stays null, and bool.TryParse then
			// fails.
			string trimmed = str == null ? null : str.Trim();
			if (trimmed == "1")
			{
				val = true;
				return true;
			}
			if (trimmed == "0")
			{
				val = false;
				return true;
			}
			return bool.TryParse( trimmed, out val );
		}

		public static bool TryImportInt (string str, out int val)
		{
			// NumberStyles.Integer allows surrounding spaces and a sign but no decimal point, so
			// "4.0" fails.
			return int.TryParse( str, NumberStyles.Integer, CultureInfo.InvariantCulture, out val );
		}

		public static bool TryImportEnum<T> (string str, out T val) where T : struct
		{
			// Case-sensitive, unlike the enum branch of TryImportObject, which ignores case.
			return TryImportEnum( str, false, out val );
		}

		public static bool TryImportEnum<T> (string str, bool ignoreCase, out T val) where T : struct
		{
			object obj;
			if (TryImportEnum( typeof(T), str, ignoreCase, out obj ))
			{
				val = (T)obj;
				return true;
			}

			val = default(T);
			return false;
		}

		public static int GetInt (string str, int defaultVal)
		{
			int val;
			return TryImportInt( str, out val ) ? val : defaultVal;
		}

		public static bool GetBool (string str, bool defaultVal)
		{
			bool val;
			return TryImportBool( str, out val ) ? val : defaultVal;
		}

		public static bool TryImportObject<T> (string str, out T val)
		{
			object obj;
			if (TryImportObject( typeof(T), str, out obj ))
			{
				val = (T)obj;
				return true;
			}

			val = default(T);
			return false;
		}

		static bool TryImportObject (Type type, string str, out object val)
		{
			val = null;

			if (type == typeof(bool))
			{
				bool b;
				if (TryImportBool( str, out b ))
					val = b;
			}
			else if (type == typeof(int))
			{
				int i;
				if (TryImportInt( str, out i ))
					val = i;
			}
			else if (type == typeof(float))
			{
				float f;
				if (TryImportFloat( str, out f ))
					val = f;
			}
			else if (type.IsEnum)
			{
				// Ignores case, and refuses numeric text unless it matches a defined member.
				TryImportEnum( type, str, true, out val );
			}
			else
			{
				float[] n = TryImportFloats( str );
				int count = n == null ? 0 : n.Length;

				// Only an exact count matches: "1,2" makes no Vector3. Three numbers make a
				// Quaternion from Euler angles in degrees, four are taken as x,y,z,w as given, and
				// a three-number Color gets alpha 1.
				if (type == typeof(Vector2) && count == 2)
					val = new Vector2( n[0], n[1] );
				else if (type == typeof(Vector3) && count == 3)
					val = new Vector3( n[0], n[1], n[2] );
				else if (type == typeof(Vector4) && count == 4)
					val = new Vector4( n[0], n[1], n[2], n[3] );
				else if (type == typeof(Quaternion) && count == 3)
					val = Quaternion.Euler( n[0], n[1], n[2] );
				else if (type == typeof(Quaternion) && count == 4)
					val = new Quaternion( n[0], n[1], n[2], n[3] );
				else if (type == typeof(Color) && count == 3)
					val = new Color( n[0], n[1], n[2] );
				else if (type == typeof(Color) && count == 4)
					val = new Color( n[0], n[1], n[2], n[3] );
			}

			// val stays null when no branch read a value, so a type not handled here, such as
			// string, always fails.
			return val != null;
		}

		static bool TryImportEnum (Type type, string str, bool ignoreCase, out object val)
		{
			// IsDefined rejects values that Enum.TryParse accepts but no member has, such as "7"
			// for an enum without a value of 7.
			if (str != null && Enum.TryParse( type, str.Trim(), ignoreCase, out val ) && Enum.IsDefined( type, val ))
				return true;

			val = null;
			return false;
		}

		static bool TryImportFloat (string str, out float val)
		{
			return float.TryParse( str, NumberStyles.Float, CultureInfo.InvariantCulture, out val );
		}

		static float[] TryImportFloats (string str)
		{
			if (String.IsNullOrEmpty( str ))
				return null;

			// Every part must be a number. "1, 2, 3" reads because spaces are allowed, but "1,,2"
			// has an empty part and gives null.
			string[] parts = str.Split( ',' );
			float[] vals = new float[parts.Length];
			for (int i = 0; i < parts.Length; ++i)
			{
				if (!TryImportFloat( parts[i], out vals[i] ))
					return null;
			}

			return vals;
		}
	}
}
