/*
 * Plain touch record that Coherent binds by explicit JavaScript names, plus parsers that fill it
 * from JSON shaped like the browser touch objects.
 */
using System;
using UnityEngine;
using Coherent.UI.Mobile.Binding;
using eldalio;
using ProcessedInput = eldalio.ProcessedInput;

namespace Zenvoro.Content.ARP
{
	[CoherentType(PropertyBindingFlags.Explicit)]
	public struct JSTouch
	{
		[CoherentProperty("identifier")]
		public int ID;

		[CoherentProperty("screenX")]
		public int ScreenX;

		[CoherentProperty("screenY")]
		public int ScreenY;

		[CoherentProperty("phase")]
		public int StateRaw;

		/// <summary>
		/// Maps phases 0 to 3 to the input system's states. Any other number is cast straight to
		/// the enum, so -1 after Reset becomes an unnamed value.
		/// </summary>
		public ProcessedInput.TouchState State
		{
			get
			{
				switch( StateRaw )
				{
					case 0:
						return ProcessedInput.TouchState.Inactive;
					case 1:
						return ProcessedInput.TouchState.Down;
					case 2:
						return ProcessedInput.TouchState.Active;
					case 3:
						return ProcessedInput.TouchState.Up;
					default:
						return (ProcessedInput.TouchState)StateRaw;
				}
			}
		}

		public void Reset ()
		{
			ID = -1;
			ScreenX = -1;
			ScreenY = -1;
			StateRaw = -1;
		}
		
		
		/// <summary>
		/// Empty input or a JSON null returns intoArray unchanged, which may itself be null.
		/// </summary>
		public static JSTouch[] TouchesFromJSON (string json, JSTouch[] intoArray = null)
		{
			if (String.IsNullOrEmpty( json ))
				return intoArray;
			
			JSONObject touchData = new JSONObject( json );
			if (touchData.type == JSONObject.Type.NULL)
				return intoArray;
			
			if (touchData.type == JSONObject.Type.ARRAY)
			{
				// With no array supplied, one sized to the JSON array is allocated. A supplied
				// array is filled only up to the shorter of the two lengths, so 3 touches into a
				// 2-slot array drops the third.
				if (intoArray == null)
					intoArray = new JSTouch[ touchData.Count ];
				
				for (int i = 0; i < touchData.Count && i < intoArray.Length; ++i)
				{
					intoArray[i] = TouchFromJSON( touchData[i] );
				}
			}
			else
			{
				// A single JSON object is treated as one touch in slot 0; a zero-length supplied
				// array is left untouched.
				if (intoArray == null)
					intoArray = new JSTouch[1];

				if (intoArray.Length > 0)
				{
					intoArray[0] = TouchFromJSON( touchData );
				}
			}
			
			return intoArray;
		}
		
		public static JSTouch TouchFromJSON (string json)
		{
			return TouchFromJSON( new JSONObject( json ) );
		}
		
		static JSTouch TouchFromJSON (JSONObject jObj)
		{
			JSTouch newTouch = new JSTouch();
			// JSON numbers are read as floats and truncated toward zero by the int cast, so 12.9
			// becomes 12.
			newTouch.ID = (int)jObj.GetField( "identifier" ).n;
			newTouch.ScreenX = (int)jObj.GetField( "screenX" ).n;
			newTouch.ScreenY = (int)jObj.GetField( "screenY" ).n;
			newTouch.StateRaw = (int)jObj.GetField( "phase" ).n;
			
			return newTouch;
		}
	}
}
