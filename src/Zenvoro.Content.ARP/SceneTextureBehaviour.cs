using UnityEngine;

using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The texture of a texture content (LoadOp_Texture), on the object that holds its planes; destroyed on unload.
	/// </summary>
	public class SceneTextureBehaviour : MonoBehaviour, ISceneContentInteraction_Texture
	{
		public Texture Tex;
		
		Texture ISceneContentInteraction_Texture.Tex
		{
			get{return Tex;}
		}
		
		/// <summary>
		/// Destroys the texture object itself, not only the reference; null means no op to wait
		/// for.
		/// </summary>
		public ISimpleOp GetUnloadOp()
		{
			if (Tex != null)
				Destroy(Tex);
			
			Tex = null;
			return null;
		}
	}
}
