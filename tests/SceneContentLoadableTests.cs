/*
 * Builds ARP folders on disk with ArpTestFolder, loads them through a manifest, and checks the
 * scene objects, meshes, textures and errors that result. Other tests cover the cached side: a
 * manifest generated from ARPFileDB entries, when a channel counts as unpacked, a channel whose UI
 * and scene load and unload through the page, and scene UI that waits for the page's
 * SceneUILoadedEvent. SaveChannel, SaveFiles and RemoveChannel write and remove matching entries
 * in the shared sync databases, under the ID suffixes .s, .cm, .sm, .cf and .sf. The tests that
 * use them remove the channel in finally, because those databases are not tied to a single test.
 */
using System.Collections;
using System.IO;
using System.Linq;
using belmevel.Internal;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;

/// <summary>
/// An ARP folder loads, config by config, into the scene objects its loaders make; a broken or missing file fails the load.
/// </summary>
[QnDTestFixture]
public class SceneContentLoadableTests
{
    [QnDTest]
    public IEnumerator ArpFolderLoadsIntoSceneObjects()
    {
        // Each Png call writes an image of the given size in one flat color; the OBJ and MTL text
        // come from ArpTestFolder's fields.
        ArpTestFolder arp = new ArpTestFolder("loadable")
            .Png("poster.png", 4, 2, Color.red)
            .File("model.obj", ArpTestFolder.Obj)
            .File("model.mtl", ArpTestFolder.Mtl)
            .Png("pano.png", 8, 4, Color.blue)
            .Png("spot.png", 2, 2, Color.green);
        // Three configs: a texture shown in 3D, an OBJ activated after loading, and a pano with a
        // hotspot config nested inside it.
        IEnumerator step = arp.Load(arp.Manifest(
            "<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\" ThreeD=\"1\"/>" +
            "<ContentConfig Name=\"model\" Path=\"model.obj\" ContentType=\"obj\"><LoadInstructionsConfig ActivateAfterLoad=\"1\"/></ContentConfig>" +
            "<ContentConfig Name=\"pano\" ContentType=\"pano\" PrimaryTex=\"pano.png\" Radius=\"5\">" +
            "<PanoHotspotConfig Name=\"spot\" Path=\"spot.png\" UVCoord=\"0.25,0.5\"/></ContentConfig>"));
        while (step.MoveNext()) yield return false;
        Assert.Null(arp.LoadError);
        // Only the top-level contents are listed, in manifest order; the hotspot is a child of
        // pano and does not appear here.
        Assert.That(arp.Controller.GetAllContent().Select(c => c.Name).ToArray(), Is.EqualTo(new[] { "poster", "model", "pano" }));

        // texture: the behaviour holds the decoded texture, a plane of its size shows it
        GameObject poster = ArpTestFolder.GameObjectOf(arp.Content("poster"));
        Texture tex = poster.GetComponent<SceneTextureBehaviour>().Tex;
        // The decoded texture keeps the 4 by 2 size it was written with.
        Assert.That(new[] { tex.width, tex.height }, Is.EqualTo(new[] { 4, 2 }));
        Assert.That(((Texture2D)tex).GetPixel(0, 0), Is.EqualTo(Color.red));
        MeshRenderer plane = poster.GetComponentInChildren<MeshRenderer>(true);
        // The plane's material uses the very same texture instance the behaviour holds.
        Assert.AreSame(tex, plane.sharedMaterial.mainTexture);
        // The collider's width matches the texture's width of 4 pixels, as 4 units.
        Assert.That(plane.GetComponent<BoxCollider>().size.x, Is.EqualTo(4f).Within(0.001f));

        // OBJ: an object per 'o', converted to left-handed, with the MTL's material through MaterialHelper
        GameObject model = ArpTestFolder.GameObjectOf(arp.Content("model"));
        // ActivateAfterLoad="1" leaves the model active once it has loaded.
        Assert.True(model.activeSelf);
        // A square face becomes 4 vertices and 6 triangle indices, meaning two triangles.
        Mesh quad = model.transform.Find("Quad").GetComponent<MeshFilter>().sharedMesh;
        Assert.That(new[] { quad.vertices.Length, quad.triangles.Length }, Is.EqualTo(new[] { 4, 6 }));
        // The x range expected once the model has been converted to left-handed coordinates.
        Assert.That(new[] { quad.vertices.Min(v => v.x), quad.vertices.Max(v => v.x) }, Is.EqualTo(new[] { -2f, 0f }));
        Assert.That(quad.normals.Select(n => n.z).ToArray(), Is.EqualTo(new[] { 1f, 1f, 1f, 1f }), "faces without normals get their triangles'");
        Material red = model.transform.Find("Quad").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.That(red.shader.name, Is.EqualTo("mtl_1_diffuse"));
        // map_Kd is the texture property that the MTL's shader declares; the width of 4 comes from
        // the texture the MTL names.
        Assert.That(red.GetTexture("map_Kd").width, Is.EqualTo(4), "the MTL's texture, in the property its shader declares");
        Assert.NotNull(model.transform.Find("Tri"));
        // Called directly with no MTL, so the illumination model alone decides the shader.
        Material unlit = BelmevelResources.SharedInstance.MaterialHelper.GenerateMaterial(null, eldalio.Misc.Obj.IlluminationModel.ColorOn_AmbientOff, null);
        Assert.That(unlit.shader.name, Is.EqualTo("mtl_0_unlit"), "no MTL: the forced model's material");

        // pano: hidden until shown, a sphere showing its texture, the hotspot inside it
        ISceneContent pano = arp.Content("pano");
        GameObject panoGO = ArpTestFolder.GameObjectOf(pano);
        // The pano loads inactive and stays hidden until it is shown.
        Assert.False(panoGO.activeSelf);
        MeshFilter sphere = panoGO.GetComponentInChildren<MeshFilter>(true);
        // The first vertex lies 5 units from the centre, which is the config's Radius.
        Assert.That(sphere.sharedMesh.vertices.Length, Is.EqualTo(5100));
        Assert.That(sphere.sharedMesh.vertices[0].magnitude, Is.EqualTo(5f).Within(0.001f));
        Assert.That(sphere.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.width, Is.EqualTo(8));
        // The hotspot becomes a child content of the pano.
        Assert.That(pano.Children.Select(c => c.Name).ToArray(), Is.EqualTo(new[] { "spot" }));

        // The step variable is reused to drive the unload.
        step = arp.Unload();
        while (step.MoveNext()) yield return false;
    }

    [QnDTest]
    public IEnumerator BrokenObjFailsTheLoadWithItsError()
    {
        ArpTestFolder arp = new ArpTestFolder("brokenobj")
            .Png("poster.png", 2, 2, Color.white)
            .File("bad.obj", "v 0 0 0\nv 1 0 0\nf 1 2 5\n");
        IARPManifest manifest = arp.Manifest(
            "<ContentConfig Name=\"beside\" Path=\"poster.png\" ContentType=\"texture\"/>" +
            "<ContentConfig Name=\"bad\" Path=\"bad.obj\" ContentType=\"obj\"/>");

        IEnumerator load = arp.Load(manifest);
        while (load.MoveNext())
        {
            yield return false;
        }
        // A failed load leaves no controller.
        Assert.Null(arp.Controller);
        Assert.That(arp.LoadError, Does.Contain("bad.obj line 3: vertex 5 does not exist"));

        // what had loaded is unloaded again
        yield return false;
        Assert.Null(GameObject.Find("beside"));
        // No texture behaviour is left anywhere in the scene.
        Assert.IsEmpty(Object.FindObjectsOfType<SceneTextureBehaviour>());
    }

    [QnDTest]
    public IEnumerator MissingFileFailsTheLoadWithItsError()
    {
        ArpTestFolder arp = new ArpTestFolder("missingfile");
        // gone.png is never written, so loading the texture fails.
        IARPManifest manifest = arp.Manifest("<ContentConfig Name=\"poster\" Path=\"gone.png\" ContentType=\"texture\"/>");

        IEnumerator load = arp.Load(manifest);
        while (load.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.Controller);
        // The error gives the file URL that the loader tried.
        Assert.That(arp.LoadError, Does.Contain("Failed to download texture at: file://" + arp.Dir + "/gone.png"));
    }

    [QnDTest]
    public void CachedArpGivesItsManifest()
    {
        ArpTestFolder arp = new ArpTestFolder("cached").Png("poster.png", 2, 2, Color.white);
        arp.Manifest("<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\"/>");
        // The file database sits beside the ARP folder, in cachedfiles.
        ARPFileDB fileDB = new ARPFileDB(Path.Combine(arp.Dir, "..", "cachedfiles"));
        fileDB.Save(new ARPFileDBEntry() { ID = "thumb", ItemType = ARPFileDBEntryType.Texture, Path = Path.Combine(arp.Dir, "poster.png") });
        fileDB.Save(new ARPFileDBEntry() { ID = "scene", ItemType = ARPFileDBEntryType.Zip, Path = arp.Dir }, true, true);
        fileDB.Save(new ARPFileDBEntry() { ID = "bare", ItemType = ARPFileDBEntryType.Zip, Path = new ArpTestFolder("bare").Png("poster.png", 2, 2, Color.white).Dir }, true, true);

        // Manifest m lists a thumbnail and an unpacked folder; the content configs come from the
        // manifest found in that folder.
        IARPManifest manifest = ARPAppHelper.GenerateManifest(
            new ManifestDBEntry() { ID = "m", FileIDs = new[] { "thumb", "scene" } }, fileDB, ARPAppHelper.CurrentAppInfo);
        IContentConfig poster = manifest.GetAllContentConfigs().Single();
        // The file path is resolved under the folder stored for the scene entry.
        Assert.That(poster.FullFilePath, Is.EqualTo(fileDB.FindEntry("scene").Path + "/poster.png"));
        Assert.True(File.Exists(poster.FullFilePath));
        // bare is an unpacked folder holding only an image and no manifest, so no manifest can be
        // generated and the result is null.
        Assert.Null(ARPAppHelper.GenerateManifest(new ManifestDBEntry() { ID = "n", FileIDs = new[] { "thumb", "bare" } }, fileDB, ARPAppHelper.CurrentAppInfo), "no unpacked folder with a manifest");
    }

    [QnDTest]
    public void ChannelIsUnpackedOnceItsManifestsAre()
    {
        ArpTestFolder arp = new ArpTestFolder("unpacked").Png("poster.png", 2, 2, Color.white);
        arp.Manifest("<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\"/>");
        ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
        // The channel and its manifests are saved, but none of their files are yet.
        SaveChannel(sync, "unpacked.c");
        try
        {
            // Before chan.cf is saved, the channel does not count as unpacked.
            Assert.False(ARPAppHelper.HasUnpackedChannel("unpacked.c", false));
            SaveFiles(sync, "unpacked.c.cf", arp.Dir);
            Assert.True(ARPAppHelper.HasUnpackedChannel("unpacked.c", false));
            // With true, the scene manifest's files are also required, and unpacked.c.sf is still
            // missing.
            Assert.False(ARPAppHelper.HasUnpackedChannel("unpacked.c", true));
            SaveFiles(sync, "unpacked.c.sf", arp.Dir);
            Assert.True(ARPAppHelper.HasUnpackedChannel("unpacked.c", true));
            // An ID with no channel entry counts as not unpacked.
            Assert.False(ARPAppHelper.HasUnpackedChannel("unknown", false));
        }
        finally
        {
            // Removes all six entries even if an assert failed, so they do not leak into other
            // tests.
            RemoveChannel(sync, "unpacked.c");
        }
    }

    // A channel of one scene in the sync databases: the channel, its scene <id>.s, and their manifests <id>.cm and
    // <id>.sm, which name the files <id>.cf and <id>.sf.
    private static void SaveChannel(ISyncUtil sync, string id)
    {
        // The channel points to its channel manifest .cm and its one scene .s, and the scene
        // points to its manifest .sm.
        sync.ChannelBridge.Save(new ChannelDBEntry() { ID = id, ManifestID = id + ".cm", SceneIDs = new[] { id + ".s" } });
        sync.SceneBridge.Save(new SceneDBEntry() { ID = id + ".s", ManifestID = id + ".sm" });
        sync.ManifestBridge.Save(new ManifestDBEntry() { ID = id + ".cm", FileIDs = new[] { id + ".cf" } });
        sync.ManifestBridge.Save(new ManifestDBEntry() { ID = id + ".sm", FileIDs = new[] { id + ".sf" } });
    }

    // An unpacked ARP folder as the files of that id.
    private static void SaveFiles(ISyncUtil sync, string id, string dir)
    {
        // An unpacked folder is stored as a Zip entry whose Path is the folder itself.
        sync.ARPFileBridge.Save(new ARPFileDBEntry() { ID = id, ItemType = ARPFileDBEntryType.Zip, Path = dir }, true, true);
    }

    private static void RemoveChannel(ISyncUtil sync, string id)
    {
        sync.ChannelBridge.Remove(id);
        sync.SceneBridge.Remove(id + ".s");
        sync.ManifestBridge.Remove(id + ".cm");
        sync.ManifestBridge.Remove(id + ".sm");
        sync.ARPFileBridge.Remove(id + ".cf");
        sync.ARPFileBridge.Remove(id + ".sf");
    }

    [QnDTest]
    public IEnumerator ChannelLoadsItsUIAndUnloads()
    {
        ArpTestFolder channelArp = new ArpTestFolder("channel");
        // The UI file itself is never written; only its path reaches the page.
        channelArp.Manifest("<ContentConfig Name=\"ui\" Path=\"ui/index.html\" ContentType=\"channelui\"/>");
        ArpTestFolder sceneArp = new ArpTestFolder("channelscene").Png("poster.png", 2, 2, Color.white);
        sceneArp.Manifest("<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\"/>");
        ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
        SaveChannel(sync, "chan");
        SaveFiles(sync, "chan.cf", channelArp.Dir);
        SaveFiles(sync, "chan.sf", sceneArp.Dir);

        // the channel UI is shown in the page view
        PageStandIn page = new PageStandIn();
        // The page must be ready before the channel loads, because the channel UI is sent to it.
        IEnumerator open = page.UntilReady();
        while (open.MoveNext())
        {
            yield return false;
        }
        try
        {
            // The channel is loaded from its stored entry, together with the shared SyncUtil that
            // holds its manifests and files.
            ChannelLoadOp load = new ChannelLoadOp(sync.ChannelBridge.FindEntry("chan"), sync, ARPAppHelper.CurrentAppInfo);
            while (load.MoveNext())
            {
                yield return false;
            }
            Assert.Null(load.Error);
            // The channel's single scene is loaded as an ARP named after its folder.
            Assert.That(load.LoadedChannel.ARPNames, Is.EqualTo(new[] { "channelscene" }));
            Assert.That(load.LoadedChannel.ManifestForARP("channelscene").GetAllContentConfigs().Single().Name, Is.EqualTo("poster"));
            // Loading stamps the channel's last loaded time, which makes it the entry that
            // FindLastLoadedEntry returns.
            Assert.NotNull(sync.ChannelBridge.FindEntry("chan").LastLoadedTime);
            Assert.That(sync.ChannelBridge.FindLastLoadedEntry().ID, Is.EqualTo("chan"));
            // page.Calls records what was sent to the page; the UI path lies under the folder
            // stored for chan.cf.
            Assert.That(page.Calls, Does.Contain("LoadChannelUI").And.Contain(sync.ARPFileBridge.FindEntry("chan.cf").Path + "/ui/index.html"));

            ChannelUnloadOp unload = new ChannelUnloadOp(load.LoadedChannel);
            while (unload.MoveNext())
            {
                yield return false;
            }
            Assert.Null(unload.Error);
            Assert.That(page.Calls, Does.Contain("UnloadChannelUI"));
        }
        finally
        {
            // Disposes the page and removes the channel even when an assert has failed.
            page.Dispose();
            RemoveChannel(sync, "chan");
        }
    }

    [QnDTest]
    public IEnumerator SceneUILoadsOnceThePageHasLoadedIt()
    {
        ArpTestFolder arp = new ArpTestFolder("sceneui");
        IARPManifest manifest = arp.Manifest("<ContentConfig Name=\"hud\" Path=\"hud/index.html\" ContentType=\"sceneui\" Exclusive=\"0\"/>");
        PageStandIn page = new PageStandIn();
        IEnumerator open = page.UntilReady();
        while (open.MoveNext())
        {
            yield return false;
        }
        try
        {
            // the page says when it has the scene UI, or why not
            int from = 0;
            // Two rounds with the same manifest: an empty quoted error means the page loaded the
            // UI, and a message means it failed.
            foreach (string error in new[] { "\"\"", "\"no such page\"" })
            {
                IEnumerator load = arp.Load(manifest);
                // Steps the load only until the page has been asked for the UI; the load then
                // waits for the page's reply.
                while (!page.Calls.Substring(from).Contains("LoadARPUI") && load.MoveNext())
                {
                    yield return false;
                }
                Assert.That(page.Calls.Substring(from), Does.Contain("LoadARPUI").And.Contain(arp.Dir + "/hud/index.html"));
                // Sends the page's reply as an event carrying a quoted error string, empty on
                // success.
                page.Call("SceneUILoadedEvent " + error);
                while (load.MoveNext())
                {
                    yield return false;
                }
                if (error == "\"\"")
                {
                    Assert.Null(arp.LoadError);
                    ISceneContent_SceneUI hud = (ISceneContent_SceneUI)arp.Content("hud");
                    Assert.That(hud.Url, Is.EqualTo("file://" + arp.Dir + "/hud/index.html"));
                    Assert.AreSame(ARPCoherentControllerManager.SharedInstance.WebBridge, hud.WebBridge);
                    IEnumerator unload = arp.Unload();
                    while (unload.MoveNext())
                    {
                        yield return false;
                    }
                    // The newlines on both sides make this match only a whole UnloadARPUI line in
                    // the call log.
                    Assert.That(page.Calls.Substring(from), Does.Contain("\nUnloadARPUI\n"), "the page unloads it");
                    // Moves the mark past this round's calls, so the second round's LoadARPUI
                    // check cannot match the first round's.
                    from = page.Calls.Length;
                }
                else
                {
                    // The error joins the UI's URL and the page's message on two lines.
                    Assert.That(arp.LoadError, Does.Contain("Failed to load scene ui: file://" + arp.Dir + "/hud/index.html\nError: no such page"));
                }
            }
        }
        finally
        {
            page.Dispose();
        }
    }
}
