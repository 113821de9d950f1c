using UnityEngine;
using belmevel.Internal;

namespace Zenvoro.Content
{
	/// <summary>
	/// Webcam controls.
	/// </summary>
	public class WebCamController : ICameraController, IWebCamController
	{
		private WebCamRenderer webCamRenderer;
		
		public WebCamController (WebCamRenderer webCamRenderer)
		{
			this.webCamRenderer = webCamRenderer;
		}

		#region IWebCamController implementation

		/// <summary>
		/// Gets or set whether the webcam is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled {
			get {
				// Also requires the GameObject to be active, so this can read false after setting
				// true.
				return webCamRenderer != null && webCamRenderer.isActiveAndEnabled;
			}
			set {
				// Without a renderer the setter does nothing.
				if(webCamRenderer != null && webCamRenderer.enabled != value) {
					webCamRenderer.enabled = value;
				}
			}
		}
		#endregion
	}
}
