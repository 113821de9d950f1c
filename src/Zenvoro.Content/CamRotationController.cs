using System;
using UnityEngine;
using Zenvoro.Misc;

namespace Zenvoro.Content
{
	/// <summary>
	/// Camera rotation controller - controls the rotation of an anchor transform.
	/// </summary>
	public class CamRotationController : ICamRotationController
	{
		private Func<Transform> findAnchorCB;

		#region ICameraController implementation

		/// <summary>
		/// Gets or sets the anchor from which to draw the camera rotation.
		/// </summary>
		/// <value>The anchor.</value>
		public Transform Anchor { 
			get {
				if(findAnchorCB != null) {
					// A throwing callback counts as no anchor, so Rotation reads as identity and
					// writes are dropped.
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
					SetAnchorSearchCallBack(
						findAnchorCB = delegate { return value; } );
				}
			} 
		}

		/// <summary>
		/// Gets the current rotation from the main camera. Setting this value will override the rotation of the camera.
		/// </summary>
		/// <value>The rotation.</value>
		public Quaternion Rotation { 
			get {
				Transform rotAnchor = Anchor;
				return rotAnchor == null ? Quaternion.identity : rotAnchor.rotation;
			} 
			set {
				Transform rotAnchor = Anchor;
				if(rotAnchor != null) {
					rotAnchor.rotation = value;
				}
			}
		}

		/// <summary>
		/// Gets the forward direction of the camera. Setting this value will override the rotation of the camera.
		/// </summary>
		/// <value>The forward of the camera.</value>
		public Vector3 Forward { 
			// Falls back to world forward when there is no anchor.
			get { return Rotation * Vector3.forward; } 
			// Uses world up as the up vector, so any roll on the anchor is lost.
			set { Rotation = Quaternion.LookRotation(value); }
		}
		
		/// <summary>
		/// Gets or sets the bearing of the camera, in relation to the compass.
		/// </summary>
		/// <value>The bearing in the current state - between 0 and 360.</value>
		public float Bearing
		{
			// Euler angles come back in the 0 to 360 range, so setting -90 reads back as 270.
			get { return Rotation.eulerAngles.y; } 
			// Yields a pure yaw, so pitch and roll are discarded.
			set { Rotation = Quaternion.Euler(new Vector3(0, value, 0)); }
		}
		#endregion

		public void SetAnchorSearchCallBack (Func<Transform> cb)
		{
			findAnchorCB = cb;
		}
	}
}
