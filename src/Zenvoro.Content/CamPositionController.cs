using System;
using UnityEngine;
using Zenvoro.Misc;

namespace Zenvoro.Content
{
	/// <summary>
	/// Default camera position controller.
	/// </summary>
	public class CamPositionController : ICamPositionController 
	{
		private Func<Transform> findAnchorCB;

		#region ICameraController implementation
		
		/// <summary>
		/// Gets or sets the anchor from which to draw the camera position.
		/// </summary>
		/// <value>The anchor.</value>
		public Transform Anchor { 
			get {
				if(findAnchorCB != null) {
					// Exceptions from the search callback are swallowed, so a failing search reads
					// as no anchor and Position falls back to zero.
					try {
						return findAnchorCB();
					} catch {}
				}
				return null;
			} 
			set { 
				if(value == null) {
					SetAnchorSearchCallBack(null);
				} else {
					// A fixed transform is wrapped in a callback, so fixed and searched anchors
					// share one path.
					SetAnchorSearchCallBack(
						findAnchorCB = delegate { return value; } );
				}
			} 
		}
		
		/// <summary>
		/// Gets or sets the position of the active camera.
		/// </summary>
		/// <value>The position of the camera.</value>
		public Vector3 Position { 
			get { 
				Transform anchor = Anchor;
				return anchor != null ? anchor.position : Vector3.zero; 
			} 
			set { 
				Transform anchor = Anchor;
				if(anchor != null) {
					anchor.position = value;
				}
			} 
		}

		public void SetAnchorSearchCallBack (Func<Transform> cb)
		{
			findAnchorCB = cb;
		}
		#endregion
	}
}
