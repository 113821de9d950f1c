/*
 * Bindable snapshot of one touch and gaze interaction, with surface-view pixel positions, hit
 * object names, duration and world-space points. Reset puts it in the idle state.
 */
using System;
using UnityEngine;
using Coherent.UI.Mobile.Binding;

namespace Zenvoro.Content.ARP
{
	[CoherentType(PropertyBindingFlags.All)]
	public struct InputState
	{
		public int SurfViewTouchPosX;
		public int SurfViewTouchPosY;
		public int SurfViewLookPosX;
		public int SurfViewLookPosY;

		public int CaptureFrame;
		public int State;
		public string InitialTouchGO;
		public string CurrentTouchGO;
		public string CurrentLookGO;
		public float TouchDuration;
		public int TouchCoordX;
		public int TouchCoordY;

		public float TouchWorldPosX;
		public float TouchWorldPosY;
		public float TouchWorldPosZ;

		public float LookWorldPosX;
		public float LookWorldPosY;
		public float LookWorldPosZ;

		/// <summary>
		/// Unset screen positions, frame and duration become -1 and object names become empty.
		/// World positions become zero, so a real origin hit cannot be told apart from "none".
		/// </summary>
		public void Reset ()
		{
			SurfViewTouchPosX = -1;
			SurfViewTouchPosY = -1;
			SurfViewLookPosX = -1;
			SurfViewLookPosY = -1;

			// The phase is stored as a plain int so the binding layer sees a number; the nested
			// enum below gives its meaning.
			State = (int)TouchState.Inactive;
			CaptureFrame = -1;
			InitialTouchGO = String.Empty;
			CurrentTouchGO = String.Empty;
			CurrentLookGO = String.Empty;
			TouchDuration = -1f;
			TouchCoordX = -1;
			TouchCoordY = -1;
			TouchWorldPosX = 0f;
			TouchWorldPosY = 0f;
			TouchWorldPosZ = 0f;
			LookWorldPosX = 0f;
			LookWorldPosY = 0f;
			LookWorldPosZ = 0f;
		}

		public enum TouchState
		{
			Inactive = 0,
			TouchDown = 1,
			Touching = 2,
			TouchUp = 3,
		}
	}
}
