using System.Collections;

using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Scene content shown by a GameObject (which may be null): active while it is active, moved and shown by Transform
	/// requests, destroyed on unload if asked.
	/// </summary>
	public class SceneContent_GameObject : SceneContent, ISceneContent_GameObject
	{
		private GameObject gameObject;
		private bool destroyOnUnload;
		
		public SceneContent_GameObject(GameObject gameObject, bool destroyOnUnload)
		{
			this.gameObject = gameObject;
			this.destroyOnUnload = destroyOnUnload;
			// The Transform interaction is added only when there is an object to act on.
			if (gameObject != null)
				AddSceneContentInteraction(new SceneContentInteraction_Transform(gameObject));
		}
		
		public GameObject GameObject
		{
			get{return gameObject;}
		}
		
		/// <summary>
		/// activeSelf is used rather than activeInHierarchy, so this reports active even when a
		/// parent object is inactive.
		/// </summary>
		protected override bool CalculateIsActive()
		{
			return gameObject != null && gameObject.activeSelf;
		}
		
		protected override void PerformSetActive(bool toState)
		{
			if (gameObject != null)
				gameObject.SetActive(toState);
		}
		
		protected override IEnumerator UnloadLogic()
		{
			if (destroyOnUnload && gameObject != null)
				Object.Destroy(gameObject);
			
			gameObject = null;
			yield break;
		}
	}
}
