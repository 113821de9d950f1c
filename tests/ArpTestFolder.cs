using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

/// <summary>
/// For the scene content fixtures: writes a small ARP folder (manifest.xml and the files its configs name),
/// reads it as the app does, and loads or unloads it through a SceneContentLoaderBehaviour.
/// </summary>
internal class ArpTestFolder
{
    // A quad (one material) and a triangle, right-handed as exported, with their MTL library.
    public const string Obj = "mtllib model.mtl\no Quad\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nusemtl red\nf 1/1 2/2 3/3 4/4\no Tri\nf 1 2 3\n";
    /// <summary>
    /// map_Kd names poster.png, so a test that loads this material must also write that file with
    /// Png.
    /// </summary>
    public const string Mtl = "newmtl red\nKd 1 0 0\nmap_Kd poster.png\nillum 1\n";

    // how long a load, an unload or anything else a test waits for may take
    public const float TimeLimit = 30f;

    public readonly string Dir;
    public IARPSceneController Controller;
    public string LoadError;
    public string UnloadError;
    private SceneContentLoaderBehaviour loader;

    public ArpTestFolder(string name)
    {
        // Each name gets its own folder, wiped first, so files from an earlier run never reach the
        // manifest.
        Dir = Path.Combine(Application.temporaryCachePath, "scenetests", name);
        if (Directory.Exists(Dir))
        {
            Directory.Delete(Dir, true);
        }
        Directory.CreateDirectory(Dir);
    }

    public ArpTestFolder File(string name, string text)
    {
        System.IO.File.WriteAllText(Path.Combine(Dir, name), text);
        return this;
    }

    public ArpTestFolder Png(string name, int width, int height, Color color)
    {
        Texture2D tex = new Texture2D(width, height);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tex.SetPixel(x, y, color);
            }
        }
        System.IO.File.WriteAllBytes(Path.Combine(Dir, name), tex.EncodeToPNG());
        return this;
    }

    // A silent WAV file: PCM, 8-bit mono, 1000 samples a second.
    public ArpTestFolder Wav(string name, float seconds)
    {
        // One byte a sample at 1000 samples a second: 2.5 s gives 2500 data bytes and a RIFF size
        // of 36 + 2500 = 2536. Fractions of a sample are truncated.
        int size = (int)(1000 * seconds);
        using (BinaryWriter w = new BinaryWriter(System.IO.File.Create(Path.Combine(Dir, name))))
        {
            w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + size);
            w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(new byte[] { 16, 0, 0, 0, 1, 0, 1, 0, 0xE8, 3, 0, 0, 0xE8, 3, 0, 0, 1, 0, 8, 0 });
            w.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            w.Write(size);
            w.Write(new byte[size]);
        }
        return this;
    }

    // The manifest's content configs, inside a V0 document.
    public IARPManifest Manifest(string contentConfigs)
    {
        // The manifest is named after the folder.
        string xml = "<Document><ManifestInfo Name=\"" + Path.GetFileName(Dir) + "\"/><ContentConfigs>" + contentConfigs + "</ContentConfigs></Document>";
        File("manifest.xml", xml);
        IARPManifest manifest = ARPManifestParser.ManifestFromText(System.IO.File.ReadAllText(Path.Combine(Dir, "manifest.xml")), ARPAppHelper.CurrentAppInfo);
        // This points the manifest at Dir, where File, Png and Wav wrote the files its configs
        // name.
        manifest.SetBaseDirectory(Dir);
        return manifest;
    }

    // Through the given scene loader (the app's), else a new one.
    public IEnumerator Load(IContentManifest manifest, SceneContentLoaderBehaviour through = null)
    {
        bool done = false;
        // The loader is kept for Unload, so Load has to run before Unload.
        loader = through ?? new GameObject("SceneContentLoader").AddComponent<SceneContentLoaderBehaviour>();
        loader.ARPLoadedEvent += (id, controller) => { Controller = controller; done = true; };
        loader.ARPLoadFailedEvent += (id, cancelled, error) => { LoadError = error; done = true; };
        loader.StartLoadingARPContentsRequest(manifest);
        // Real time is not scaled by Time.timeScale, so a paused or slowed game does not stretch
        // the limit.
        float until = Time.realtimeSinceStartup + TimeLimit;
        while (!done)
        {
            if (Time.realtimeSinceStartup > until)
            {
                // After a timeout Controller stays unset, so callers have to check LoadError
                // before using it.
                LoadError = "The load took more than " + TimeLimit + " s";
                yield break;
            }
            // Yielding a plain value waits one frame.
            yield return false;
        }
    }

    public IEnumerator Unload()
    {
        bool done = false;
        loader.ARPUnloadedEvent += id => done = true;
        loader.ARPUnloadFailedEvent += (id, error) => { UnloadError = error; done = true; };
        loader.StartUnloadingARPContentsRequest();
        float until = Time.realtimeSinceStartup + TimeLimit;
        while (!done)
        {
            if (Time.realtimeSinceStartup > until)
            {
                UnloadError = "The unload took more than " + TimeLimit + " s";
                yield break;
            }
            yield return false;
        }
        // destroyed objects are gone at the end of the frame
        yield return false;
        // This also destroys a loader that was passed to Load, even the app's own.
        UnityEngine.Object.Destroy(loader.gameObject);
    }

    public ISceneContent Content(string name)
    {
        // Returns the first content with that name, or null. Controller is only set after a
        // successful Load.
        foreach (ISceneContent content in Controller.GetAllContent())
        {
            if (content.Name == name)
            {
                return content;
            }
        }
        return null;
    }

    public static GameObject GameObjectOf(ISceneContent content)
    {
        // This throws InvalidCastException for content that is not backed by a GameObject.
        return ((ISceneContent_GameObject)content).GameObject;
    }

    public static List<UnityEngine.Object> Everything(GameObject under)
    {
        List<UnityEngine.Object> found = new List<UnityEngine.Object>();
        // The true argument includes inactive objects, and the list starts with the object passed
        // in.
        foreach (Transform t in under.GetComponentsInChildren<Transform>(true))
        {
            found.Add(t.gameObject);
        }
        return found;
    }
}
