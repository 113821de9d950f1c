/*
 * Hooks this partial class's handlers to the shared page controller's screenshot, sharing and
 * gallery events, and to the static capture-saved event, and unhooks them again. RegisterListeners
 * unsubscribes first, so calling it twice leaves each handler subscribed once rather than twice.
 */
namespace Zenvoro.Content.ARP
{
	public partial class ScreenShotBridge
	{
		private void RegisterListeners()
		{
			UnregisterListeners();

			IARPCoherentController page = ARPCoherentControllerManager.SharedInstance;
			page.CaptureScreenShotRequestEvent += OnCaptureScreenShotRequestEvent;
			page.CompositeScreenShotRequestEvent += OnCompositeScreenShotRequestEvent;
			page.SaveScreenShotToCameraRollRequestEvent += OnSaveScreenShotToCameraRollRequestEvent;
			page.ShareContentRequestEvent += OnShareContentRequestEvent;
			page.SavePhotoToGalleryEvent += OnSavePhotoToGalleryEvent;
			page.RemoveGalleryItemEvent += OnRemoveGalleryItemEvent;
			page.RemoveGalleryItemsEvent += OnRemoveGalleryItemsEvent;
			// A plain assignment rather than +=, so it replaces any earlier callback;
			// UnregisterListeners does not touch it.
			page.Callback_GetGalleryItems = GenerateGalleryItemJSON;

			ScreenShotCaptureBhvr.OnDidSaveScreenShotEvent += OnScreenshotCaptured;
		}

		private void UnregisterListeners()
		{
			IARPCoherentController page = ARPCoherentControllerManager.SharedInstance;
			page.CaptureScreenShotRequestEvent -= OnCaptureScreenShotRequestEvent;
			page.CompositeScreenShotRequestEvent -= OnCompositeScreenShotRequestEvent;
			page.SaveScreenShotToCameraRollRequestEvent -= OnSaveScreenShotToCameraRollRequestEvent;
			page.ShareContentRequestEvent -= OnShareContentRequestEvent;
			page.SavePhotoToGalleryEvent -= OnSavePhotoToGalleryEvent;
			page.RemoveGalleryItemEvent -= OnRemoveGalleryItemEvent;
			page.RemoveGalleryItemsEvent -= OnRemoveGalleryItemsEvent;

			ScreenShotCaptureBhvr.OnDidSaveScreenShotEvent -= OnScreenshotCaptured;
		}
	}
}
