/*
 * Declares callbacks for saving screenshots to the camera roll, sharing content, reporting a
 * finished save with its texture, path and error, and adding or removing gallery items.
 */
using UnityEngine;

namespace Zenvoro.Content.ARP
{
// ScreenShot saving
  public delegate void SaveScreenShotToCameraRollRequestDelegate(string atPath, string albumName);
  public delegate void ShareContentRequestDelegate(string msg, string url, string photoPath);
  public delegate void OnDidSaveScreenShot(Texture2D texture, string filePath, string error);

  public delegate void SavePhotoToGalleryDelegate(string photoPath, string forCollection);
  public delegate void RemoveGalleryItemDelegate(string itemID);
  public delegate void RemoveGalleryItemsDelegate(string forCollection);
}
