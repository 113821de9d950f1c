using UnityEngine;

namespace Zenvoro.Content
{
	public interface ICameraConfig : IComponentConfig
	{
		/// <summary>
		/// Every setting is nullable, so an absent value differs from zero or false.
		/// </summary>
		float? Depth {get;}
		bool? Orthographic {get;}// if this is true, we don't use FOV.
		float? OrthographicSize {get;}
		float? FOV { get; }
		float? NearClip { get; }
		float? FarClip { get; }
		Color? BgColor {get;}
		bool? AudioListener {get;}
		
	}
	

}
