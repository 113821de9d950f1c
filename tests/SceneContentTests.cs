using System.Collections;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;

/// <summary>
/// Loaded content is driven by interaction requests that reach it by path, animation sequences play through
/// their interaction, a video plays for its length and shows on the materials it names, and unloading a scene
/// leaves nothing of it behind.
/// </summary>
[QnDTestFixture]
public class SceneContentTests
{
    private const string PanoScene =
        "<ContentConfig Name=\"pano\" ContentType=\"pano\" PrimaryTex=\"pano.png\">" +
        "<AudioContentConfig Name=\"ambience\" Path=\"ambience.wav\" ContentType=\"audio\"/>" +
        "<PanoHotspotConfig Name=\"spot\" Path=\"spot.png\"/></ContentConfig>" +
        "<AudioContentConfig Name=\"music\" Path=\"music.wav\" ContentType=\"audio\"/>" +
        "<ContentConfig Name=\"site\" Path=\"http://example.com/page\" ContentType=\"webpage\"/>";

    private ArpTestFolder PanoFolder(string name)
    {
        return new ArpTestFolder(name)
            .Png("pano.png", 8, 4, Color.blue)
            .Png("spot.png", 2, 2, Color.green)
            .Wav("ambience.wav", 10f)
            .Wav("music.wav", 10f);
    }

    [QnDTest]
    public IEnumerator InteractionsReachLoadedContentByPath()
    {
        ArpTestFolder arp = PanoFolder("interactions");
        IEnumerator load = arp.Load(arp.Manifest(PanoScene));
        while (load.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.LoadError);
        ARPScenePlayer player = (ARPScenePlayer)arp.Controller;
        ISceneContent pano = arp.Content("pano");
        SceneAudioBehaviour music = ArpTestFolder.GameObjectOf(arp.Content("music")).GetComponent<SceneAudioBehaviour>();
        SceneAudioBehaviour ambience = ArpTestFolder.GameObjectOf(pano.FindChild("ambience")).GetComponent<SceneAudioBehaviour>();

        Assert.True(player.InteractionRequest("pano", "Pano", "Show"));
        Assert.True(ArpTestFolder.GameObjectOf(pano).activeInHierarchy);
        Assert.True(pano.FindChild("ambience").IsActive);
        Assert.True(pano.FindChild("spot").IsActive);

        // both sounds play once loaded; then each is reached by its own path
        float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
        while (!(music.IsPlaying && ambience.IsPlaying) && Time.realtimeSinceStartup < limit)
        {
            yield return false;
        }
        Assert.True(music.IsPlaying && ambience.IsPlaying);
        Assert.True(player.InteractionRequest("**", "Audio", "Stop"));
        Assert.False(music.IsPlaying || ambience.IsPlaying);
        Assert.True(player.InteractionRequest("pano/ambience", "Audio", "Play"));
        Assert.True(ambience.IsPlaying);
        Assert.False(music.IsPlaying);
        Assert.True(player.InteractionRequest("music", "Audio", "Play"));
        Assert.True(music.IsPlaying);
        Assert.True(player.InteractionRequest("**", "Audio", "Pause"));
        Assert.False(music.IsPlaying || ambience.IsPlaying);

        StringWriter printed = new StringWriter();
        TextWriter stdout = System.Console.Out;
        System.Console.SetOut(printed);
        bool opened = player.InteractionRequest("site", "Web", "OpenWebPage");
        System.Console.SetOut(stdout);
        Assert.True(opened);
        Assert.That(printed.ToString(), Does.Contain("Application.OpenURL: http://example.com/page"));

        Assert.True(player.InteractionRequest("pano", "Pano", "Hide"));
        Assert.False(ArpTestFolder.GameObjectOf(pano).activeInHierarchy);
        Assert.False(player.InteractionRequest("nothing", "Audio", "Play"));

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext())
        {
            yield return false;
        }
    }

    [QnDTest]
    public IEnumerator UnloadingLeavesNothingBehind()
    {
        ArpTestFolder arp = PanoFolder("unload").Png("poster.png", 2, 2, Color.white);
        IEnumerator load = arp.Load(arp.Manifest(PanoScene + "<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\" ThreeD=\"1\"/>"));
        while (load.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.LoadError);
        List<Object> loaded = ArpTestFolder.Everything(((ARPScenePlayer)arp.Controller).gameObject);
        ISceneContent hotspot = arp.Content("pano").FindChild("spot");
        loaded.AddRange(ArpTestFolder.Everything(ArpTestFolder.GameObjectOf(hotspot)));
        Texture poster = ArpTestFolder.GameObjectOf(arp.Content("poster")).GetComponent<SceneTextureBehaviour>().Tex;
        loaded.Add(poster);
        Assert.That(loaded.Count, Is.GreaterThan(8));

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.UnloadError);
        Assert.True(arp.Controller.IsUnloaded);
        Assert.IsEmpty(arp.Controller.GetAllContent());
        Assert.IsEmpty(loaded.FindAll(o => o != null));
    }

    private class AnimEventReceiver : MonoBehaviour
    {
        public List<string> Received = new List<string>();

        public void OnHalfOpen(AnimationEvent animEvent)
        {
            Received.Add(animEvent.stringParameter);
        }
    }

    [QnDTest]
    public IEnumerator AnimSequencesPlayThroughTheAnimInteraction()
    {
        GameObject door = new GameObject("door");
        AnimSequenceBehaviour sequence = new GameObject("hinge").AddComponent<AnimSequenceBehaviour>();
        sequence.transform.parent = door.transform;
        sequence.FrameRate = 300f;
        sequence.AnimManifestText = "# door\na 0 30 open once\na 31 60 swing loop\na 61 90 close\ne 15 OnHalfOpen sp=door\n";
        AnimEventReceiver receiver = sequence.gameObject.AddComponent<AnimEventReceiver>();

        SceneContent_GameObject content = new SceneContent_GameObject(door, true);
        content.SetName("door");
        content.AddSceneContentInteraction(new SceneContentInteraction_AnimPlayer(door));
        List<string> events = new List<string>();
        content.ContentInteractionEvent += (c, category, eventName, parameters) => events.Add(category + "/" + eventName + "/" + parameters[0]);

        Assert.True(content.InteractionRequest("Anim", "Play", "open"));
        Assert.True(content.InteractionRequest("Anim", "Play", "close", false));
        Assert.That(events, Is.EqualTo(new[] { "Anim/Started/open" }));
        float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
        while (!events.Contains("Anim/Started/close") && Time.realtimeSinceStartup < limit)
        {
            yield return false;
        }
        Assert.That(events, Is.EqualTo(new[] { "Anim/Started/open", "Anim/Finished/open", "Anim/Started/close" }));
        Assert.That(receiver.Received, Is.EqualTo(new[] { "door" }));

        // playing now replaces the queued and the playing anim; a looping anim never finishes
        Assert.True(content.InteractionRequest("Anim", "Play", "swing", true));
        float until = Time.time + 0.5f;
        while (Time.time < until)
        {
            yield return false;
        }
        Assert.That(events[events.Count - 1], Is.EqualTo("Anim/Started/swing"));

        IContentUnloadOp unload = content.GetUnloadOp();
        while (unload.MoveNext())
        {
            yield return false;
        }
        yield return false;
        Assert.True(door == null);
    }

    // An MP4 header: a movie of the given length (mvhd) with a video track of the given size (tkhd).
    private static byte[] Mp4(int milliseconds, int width, int height)
    {
        byte[] mvhd = new byte[100];
        Put(mvhd, 12, 1000);
        Put(mvhd, 16, milliseconds);
        byte[] tkhd = new byte[84];
        Put(tkhd, 76, width << 16);
        Put(tkhd, 80, height << 16);
        return Concat(Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom")), Box("moov", Box("mvhd", mvhd), Box("trak", Box("tkhd", tkhd))));
    }

    private static byte[] Box(string type, params byte[][] parts)
    {
        byte[] body = Concat(parts);
        byte[] box = new byte[8 + body.Length];
        Put(box, 0, box.Length);
        System.Text.Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
        body.CopyTo(box, 8);
        return box;
    }

    private static byte[] Concat(params byte[][] parts)
    {
        List<byte> all = new List<byte>();
        foreach (byte[] part in parts)
        {
            all.AddRange(part);
        }
        return all.ToArray();
    }

    private static void Put(byte[] data, int at, int value)
    {
        data[at] = (byte)(value >> 24);
        data[at + 1] = (byte)(value >> 16);
        data[at + 2] = (byte)(value >> 8);
        data[at + 3] = (byte)value;
    }

    [QnDTest]
    public IEnumerator VideoPlaysForItsLengthThroughTheVideoInteraction()
    {
        ArpTestFolder arp = new ArpTestFolder("video");
        File.WriteAllBytes(Path.Combine(arp.Dir, "clip.mp4"), Mp4(1000, 64, 32));
        IEnumerator load = arp.Load(arp.Manifest("<ContentConfig Name=\"clip\" Path=\"clip.mp4\" ContentType=\"video\" ThreeD=\"1\"/>"));
        while (load.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.LoadError);
        ARPScenePlayer player = (ARPScenePlayer)arp.Controller;
        Zenvoro.Content.Video.VideoTexturePlayerBehaviour video =
            ArpTestFolder.GameObjectOf(arp.Content("clip")).GetComponent<Zenvoro.Content.Video.VideoTexturePlayerBehaviour>();
        Assert.That(new object[] { video.VideoDuration, video.VideoWidth, video.VideoHeight, video.IsPlaying }, Is.EqualTo(new object[] { 1f, 64, 32, false }));

        List<string> events = new List<string>();
        player.SceneContentInteractionEvent += (content, category, eventName, parameters) => events.Add(content.Name + "/" + category + "/" + eventName);
        Assert.True(player.InteractionRequest("clip", "Video", "Play"));
        Assert.True(video.IsPlaying);
        float started = Time.time;
        float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
        while (!events.Contains("clip/Video/Finished") && Time.realtimeSinceStartup < limit)
        {
            yield return false;
        }
        // its length, less the frame it started in (the engine stand-in caps a frame at a third of a second)
        Assert.That(Time.time - started, Is.GreaterThan(0.6f));
        Assert.That(events, Is.EqualTo(new[] { "clip/Video/Started", "clip/Video/Finished" }));
        Assert.False(video.IsPlaying);

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext())
        {
            yield return false;
        }
    }

    [QnDTest]
    public IEnumerator VideoPanoShowsTheVideoOnItsSphere()
    {
        ArpTestFolder arp = new ArpTestFolder("videopano").Png("key.png", 2, 2, Color.red);
        File.WriteAllBytes(Path.Combine(arp.Dir, "clip.mp4"), Mp4(1000, 64, 32));
        IEnumerator load = arp.Load(arp.Manifest("<ContentConfig Name=\"vidpano\" ContentType=\"pano\">" +
            "<ContentConfig Name=\"clip\" Path=\"clip.mp4\" ContentType=\"video\" ThreeD=\"1\" KeyFrameTex=\"key.png\"/></ContentConfig>"));
        while (load.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.LoadError);
        ISceneContent pano = arp.Content("vidpano");
        Material sphere = ArpTestFolder.GameObjectOf(pano).GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        Texture videoTex = ArpTestFolder.GameObjectOf(pano.FindChild("clip")).GetComponent<Zenvoro.Content.Video.VideoTexturePlayerBehaviour>().VideoTexture;

        // the video's material config names the sphere's material, which takes the video's texture as the video starts
        Assert.That(sphere.name, Is.EqualTo("PanoMaterial_vidpano"));
        Assert.Null(sphere.mainTexture);
        Assert.True(((ARPScenePlayer)arp.Controller).InteractionRequest("vidpano", "Pano", "Show"));
        Assert.NotNull(videoTex);
        Assert.AreSame(videoTex, sphere.mainTexture);

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext())
        {
            yield return false;
        }
    }
}
