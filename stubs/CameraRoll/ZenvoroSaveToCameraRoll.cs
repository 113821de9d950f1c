// Stand-in for the native camera-roll plugin (ZenvoroSaveToCameraRoll) that saves a photo to the
// device's photo album. The album here is the folder CameraRoll beside Application.temporaryCachePath:
// the file is copied there (under a new name if one of its name is there already), and the plugin's
// answer goes back as it would from the device, by SendMessage to the named GameObject with the
// error, or "" once saved.
using System;
using System.IO;
using UnityEngine;

public static class ZenvoroSaveToCameraRoll
{
    public static string AlbumPath
    {
        get { return Path.Combine(Path.GetDirectoryName(Application.temporaryCachePath), "CameraRoll"); }
    }

    public static void SaveToCameraRoll(string path, string gameObjectName, string methodName)
    {
        string error = string.Empty;
        try
        {
            Directory.CreateDirectory(AlbumPath);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string saved = Path.Combine(AlbumPath, name + extension);
            for (int i = 1; File.Exists(saved); i++)
            {
                saved = Path.Combine(AlbumPath, name + "_" + i + extension);
            }
            File.Copy(path, saved);
        }
        catch (Exception e)
        {
            error = e.Message;
        }

        GameObject receiver = GameObject.Find(gameObjectName);
        if (receiver != null)
        {
            receiver.SendMessage(methodName, error);
        }
    }
}
