/*
 * Each test builds its content from a scratch folder (pictures, sounds and a hand-built MP4 header
 * written to disk), loads it through a scene loader, and then drives it by interaction requests or
 * by instruction strings sent from the page. Each test then waits for the outcome in
 * frame-by-frame loops capped by a real-time limit, asserts on the result and unloads. The
 * failing-unload content, the animation event receiver and the MP4 byte helpers exist only to feed
 * those tests.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;

/// <summary>
/// The page drives loaded content by path and hears its events (a video plays for its length), content made from an
/// object is moved and shown, animation sequences play through their interaction (a loop or ping-pong raising each event
/// once a pass), a video shows on the materials it names, unloading a scene leaves nothing of it behind, and a scene
/// whose unload failed loads again.
/// </summary>
[QnDTestFixture]
public class SceneContentTests
{
    /// <summary>
    /// The manifest shared by several tests: a pano holding its own ambience sound and hotspot,
    /// plus top-level music and a web page, so content can be reached both at the top level and as
    /// a child by path.
    /// </summary>
    private const string PanoScene =
        "<ContentConfig Name=\"pano\" ContentType=\"pano\" PrimaryTex=\"pano.png\">" +
        "<AudioContentConfig Name=\"ambience\" Path=\"ambience.wav\" ContentType=\"audio\"/>" +
        "<PanoHotspotConfig Name=\"spot\" Path=\"spot.png\"/></ContentConfig>" +
        "<AudioContentConfig Name=\"music\" Path=\"music.wav\" ContentType=\"audio\"/>" +
        "<ContentConfig Name=\"site\" Path=\"http://example.com/page\" ContentType=\"webpage\"/>";

    /// <summary>
    /// Writes the files PanoScene names, so every path in that manifest resolves on load.
    /// </summary>
    private ArpTestFolder PanoFolder(string name)
    {
        return new ArpTestFolder(name)
            .Png("pano.png", 8, 4, Color.blue)
            .Png("spot.png", 2, 2, Color.green)
            .Wav("ambience.wav", 10f)
            .Wav("music.wav", 10f);
    }

    // The page's content instructions, which the page view takes in the next frame.
    private static IEnumerator PageCalls(PageStandIn page, params string[] instructions)
    {
        foreach (string instruction in instructions)
        {
            page.Call("ContentInstructionRequest " + instruction);
        }
        // Yields twice after queueing every instruction, so the page view has taken them in before
        // the caller's assertions run.
        yield return false;
        yield return false;
    }

    [QnDTest]
    public IEnumerator PageDrivesLoadedContentByPath()
    {
        // the app's join: the page view, the message bridge, and the channel sequence (its scene loader loads the
        // folder) with its monitor, which forwards the content's events to the page
        ArpTestFolder arp = PanoFolder("interactions");
        // Builds a header-only MP4 whose length is one second (1000 units at a timescale of 1000)
        // and whose size is 64 by 32, which the player's properties are checked against.
        File.WriteAllBytes(Path.Combine(arp.Dir, "clip.mp4"), Mp4(1000, 64, 32));
        PageStandIn page = new PageStandIn();
        // One object carries the page view, the message bridge and the channel sequence with its
        // monitor, so page instructions and content events travel through the same object the
        // scene is loaded under.
        GameObject app = new GameObject("App", typeof(belmevel.Internal.JSMessageBridgeBehaviour), typeof(ChannelSequenceBehaviour), typeof(ChannelSequenceMonitorBehaviour));
        try
        {
            // The page must be ready before any instruction is sent, or the calls would have
            // nowhere to land.
            IEnumerator step = page.UntilReady();
            while (step.MoveNext()) yield return false;
            // Loads through the channel sequence's own scene loader rather than a separate one, so
            // the content is the one the page's instructions reach.
            step = arp.Load(arp.Manifest(PanoScene + "<ContentConfig Name=\"clip\" Path=\"clip.mp4\" ContentType=\"video\" ThreeD=\"1\"/>"),
                app.GetComponent<ChannelSequenceBehaviour>().SceneLoader);
            while (step.MoveNext()) yield return false;
            Assert.Null(arp.LoadError);
            ISceneContent pano = arp.Content("pano");
            SceneAudioBehaviour music = ArpTestFolder.GameObjectOf(arp.Content("music")).GetComponent<SceneAudioBehaviour>();
            // Ambience is not top-level content; it is found only as a child of the pano.
            SceneAudioBehaviour ambience = ArpTestFolder.GameObjectOf(pano.FindChild("ambience")).GetComponent<SceneAudioBehaviour>();
            Zenvoro.Content.Video.VideoTexturePlayerBehaviour video =
                ArpTestFolder.GameObjectOf(arp.Content("clip")).GetComponent<Zenvoro.Content.Video.VideoTexturePlayerBehaviour>();
            // Before any play request the video reports its header values: one second long, 64 by
            // 32, and not playing.
            Assert.That(new object[] { video.VideoDuration, video.VideoWidth, video.VideoHeight, video.IsPlaying }, Is.EqualTo(new object[] { 1f, 64, 32, false }));

            // An instruction reads as content path, then category, then method.
            step = PageCalls(page, "pano Pano Show");
            while (step.MoveNext()) yield return false;
            Assert.True(ArpTestFolder.GameObjectOf(pano).activeInHierarchy);
            Assert.True(pano.FindChild("ambience").IsActive && pano.FindChild("spot").IsActive);

            // both sounds play once loaded; then each is reached by its own path
            float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
            while (!(music.IsPlaying && ambience.IsPlaying) && Time.realtimeSinceStartup < limit) yield return false;
            Assert.True(music.IsPlaying && ambience.IsPlaying);
            // After "** Audio Stop" the music stays silent, so "**" reaches it; the ambience is
            // then restarted by its full path "pano/ambience".
            step = PageCalls(page, "** Audio Stop", "pano/ambience Audio Play");
            while (step.MoveNext()) yield return false;
            Assert.True(ambience.IsPlaying && !music.IsPlaying);
            step = PageCalls(page, "music Audio Play");
            while (step.MoveNext()) yield return false;
            Assert.True(music.IsPlaying);
            // One batch mixes a pause, a request for content that does not exist, a web page and a
            // hide; the assertions after it show that the unknown name does not keep the later
            // instructions from taking effect.
            step = PageCalls(page, "** Audio Pause", "nothing Audio Play", "site Web OpenWebPage", "pano Pano Hide");
            while (step.MoveNext()) yield return false;
            Assert.False(music.IsPlaying || ambience.IsPlaying);
            Assert.That(page.Calls, Does.Contain("Application.OpenURL: http://example.com/page\n"));
            Assert.False(ArpTestFolder.GameObjectOf(pano).activeInHierarchy);

            // the video's events come back to the page under its path, Finished at its length
            int from = page.Calls.Length;
            step = PageCalls(page, "clip Video Play");
            while (step.MoveNext()) yield return false;
            float started = Time.time;
            while (!page.Calls.Substring(from).Contains("\"Finished\"") && Time.realtimeSinceStartup < limit) yield return false;
            // its length, less the frames it started in (the engine stand-in caps a frame at a third of a second)
            Assert.That(Time.time - started, Is.GreaterThan(0.6f));
            // ".*" stops at a line break, so each match is one event line; exactly Started and
            // then Finished must come back, both under the path "clip".
            Assert.That(Regex.Matches(page.Calls.Substring(from), "NotifyContentEvent .*").Select(m => m.Value).ToArray(),
                Is.EqualTo(new[] { "NotifyContentEvent \"clip\" \"Video\" \"Started\" []", "NotifyContentEvent \"clip\" \"Video\" \"Finished\" []" }));

            // Unloading sits inside the try, so the page and the app object are still released if
            // an assertion above fails.
            step = arp.Unload();
            while (step.MoveNext()) yield return false;
        }
        finally
        {
            page.Dispose();
            Object.Destroy(app);
        }
    }

    [QnDTest]
    public void TransformMovesAndShowsTheContentsObject()
    {
        // Builds a board with one child, face, so a SetActive request can be aimed either at the
        // object or at a named child.
        GameObject board = new GameObject("board");
        GameObject face = new GameObject("face");
        face.transform.parent = board.transform;
        Transform stage = new GameObject("stage").transform;
        SceneContent_GameObject content = new SceneContent_GameObject(board, true);

        // SetParent moves the content's object itself under the given transform.
        Assert.True(content.InteractionRequest("Transform", "SetParent", stage));
        Assert.AreSame(stage, board.transform.parent);
        // With a child name and the text "false", only the child is hidden and the board stays
        // active.
        Assert.True(content.InteractionRequest("Transform", "SetActive", "face", "false"));
        Assert.True(board.activeSelf && !face.activeSelf);
        // With a bool and no name, the content's own object is hidden.
        Assert.True(content.InteractionRequest("Transform", "SetActive", false));
        Assert.False(board.activeSelf);
        // Content made from a null object turns down Transform requests and returns false.
        Assert.False(new SceneContent_GameObject(null, true).InteractionRequest("Transform", "SetActive", true), "no object to move or show");
        // a category the content can't take, a child can
        SceneContent_GameObject link = new SceneContent_GameObject(null, true);
        link.SetName("link");
        link.AddSceneContentInteraction(new SceneContentInteraction_Web("http://example.org/"));
        content.AddChild(link);
        // The content itself has no Web interaction; the check passes through the child link added
        // just above.
        Assert.True(content.CanHandleInteraction(true, "*", "Web"));
        // After SetParent the board is under the stage, so destroying the stage also removes the
        // board and its face.
        Object.Destroy(stage.gameObject);
    }

    [QnDTest]
    public IEnumerator UnloadingLeavesNothingBehind()
    {
        // Adds a texture poster to the pano scene, so a texture is among the things that must be
        // released.
        ArpTestFolder arp = PanoFolder("unload").Png("poster.png", 2, 2, Color.white);
        IEnumerator load = arp.Load(arp.Manifest(PanoScene + "<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\" ThreeD=\"1\"/>"));
        while (load.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.LoadError);
        // Gathers every object under the scene player's GameObject while the scene is still
        // loaded.
        List<Object> loaded = ArpTestFolder.Everything(((ARPScenePlayer)arp.Controller).gameObject);
        ISceneContent hotspot = arp.Content("pano").FindChild("spot");
        // The hotspot's objects are gathered apart from the player's.
        loaded.AddRange(ArpTestFolder.Everything(ArpTestFolder.GameObjectOf(hotspot)));
        Texture poster = ArpTestFolder.GameObjectOf(arp.Content("poster")).GetComponent<SceneTextureBehaviour>().Tex;
        loaded.Add(poster);
        // A floor on the count, so the final emptiness check cannot pass with almost nothing
        // gathered.
        Assert.That(loaded.Count, Is.GreaterThan(8));

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext())
        {
            yield return false;
        }
        Assert.Null(arp.UnloadError);
        Assert.True(arp.Controller.IsUnloaded);
        Assert.IsEmpty(arp.Controller.GetAllContent());
        // Destroyed engine objects compare equal to null, so an empty result means each gathered
        // object was destroyed.
        Assert.IsEmpty(loaded.FindAll(o => o != null));
    }

    // A content whose unload fails, as one whose resources the device won't release.
    private class UnloadFailingContent : SceneContent_GameObject
    {
        /// <summary>
        /// Built on a null object and named "stuck", so it can be added to a loaded scene without
        /// any files.
        /// </summary>
        public UnloadFailingContent() : base(null, true)
        {
            SetName("stuck");
        }

        /// <summary>
        /// The method has no yield, so it is not an iterator and the exception is thrown as soon as
        /// UnloadLogic is called, before any step runs.
        /// </summary>
        protected override IEnumerator UnloadLogic()
        {
            throw new IOException("still in use");
        }
    }

    [QnDTest]
    public IEnumerator SceneLoadsAgainAfterAFailedUnload()
    {
        // Uses a single poster so the scene loads with nothing but the failing content to trouble
        // the unload.
        ArpTestFolder arp = new ArpTestFolder("failedunload").Png("poster.png", 2, 2, Color.white);
        IContentManifest manifest = arp.Manifest("<ContentConfig Name=\"poster\" Path=\"poster.png\" ContentType=\"texture\"/>");
        SceneContentLoaderBehaviour loader = new GameObject("SceneContentLoader").AddComponent<SceneContentLoaderBehaviour>();
        IEnumerator step = arp.Load(manifest, loader);
        while (step.MoveNext()) yield return false;
        ((ARPScenePlayer)arp.Controller).AddContent(new UnloadFailingContent());
        string error = null;
        // The failure comes only through this event; the handler keeps the error text to be
        // checked after the wait.
        loader.ARPUnloadFailedEvent += (id, e) => error = e;
        // Returns true once the unload has started, while the failure itself comes later through
        // the event.
        Assert.True(loader.StartUnloadingARPContentsRequest());
        float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
        while (error == null && Time.realtimeSinceStartup < limit) yield return false;
        Assert.That(error, Does.Contain("still in use"));

        // the unload still destroyed the scene: nothing is left loaded, and it loads again
        Assert.Null(loader.LoadedController);
        // Loads the same manifest into the same loader, which shows the failed unload left the
        // loader free to load again.
        step = arp.Load(manifest, loader);
        while (step.MoveNext()) yield return false;
        Assert.Null(arp.LoadError);
        step = arp.Unload();
        while (step.MoveNext()) yield return false;
        Assert.Null(arp.UnloadError);
    }

    /// <summary>
    /// Receives the animation event the door manifest names; the method name must match the event's
    /// function name, OnHalfOpen.
    /// </summary>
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
        // The sequence sits on a child, hinge, while the content wraps the door above it, so the
        // Anim interaction finds the sequence below the object it is given.
        GameObject door = new GameObject("door");
        AnimSequenceBehaviour sequence = new GameObject("hinge").AddComponent<AnimSequenceBehaviour>();
        sequence.transform.parent = door.transform;
        // At 300 frames a second, the 30-frame open anim lasts a tenth of a second, which keeps
        // the waits short.
        sequence.FrameRate = 300f;
        sequence.AnimManifestText = "# door\na 0 30 open once\na 31 60 swing loop\na 61 90 close\ne 15 OnHalfOpen sp=door\n";
        AnimEventReceiver receiver = sequence.gameObject.AddComponent<AnimEventReceiver>();

        SceneContent_GameObject content = new SceneContent_GameObject(door, true);
        content.SetName("door");
        content.AddSceneContentInteraction(new SceneContentInteraction_AnimPlayer(door));
        List<string> events = new List<string>();
        // Each event is recorded as category/event/first parameter, for example
        // "Anim/Started/open".
        content.ContentInteractionEvent += (c, category, eventName, parameters) => events.Add(category + "/" + eventName + "/" + parameters[0]);

        // a line of spaces is passed over; a float parameter is read whatever the culture
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // German culture writes 0.5 as "0,5", so reading "0.5" gives 0.5 only if the parser
            // ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Appends a line of spaces and then a new event, and takes the last event parsed,
            // which is the appended one with fp=0.5.
            IAnimEventData halfOpen = AnimManifest.ManifestFromText(sequence.AnimManifestText + "   \ne 16 OnHalfOpen fp=0.5\n").AnimEventInfos.Last();
            Assert.AreEqual(0.5f, halfOpen.FloatParam);
        }
        finally
        {
            // The culture is restored in finally, so a failed check does not leave later tests
            // running under German settings.
            CultureInfo.CurrentCulture = culture;
        }

        Assert.True(content.InteractionRequest("Anim", "Play", "open"));
        // Called with false, close is queued behind open rather than started, so only open's
        // Started has been raised at this point.
        Assert.True(content.InteractionRequest("Anim", "Play", "close", false));
        Assert.That(events, Is.EqualTo(new[] { "Anim/Started/open" }));
        float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
        while (!events.Contains("Anim/Started/close") && Time.realtimeSinceStartup < limit)
        {
            yield return false;
        }
        Assert.That(events, Is.EqualTo(new[] { "Anim/Started/open", "Anim/Finished/open", "Anim/Started/close" }));
        // Frame 15 falls inside open (0 to 30), so the half-open event reaches the receiver
        // exactly once, with its string "door".
        Assert.That(receiver.Received, Is.EqualTo(new[] { "door" }));

        // playing now replaces the queued and the playing anim; a looping anim never finishes
        Assert.True(content.InteractionRequest("Anim", "Play", "swing", true));
        // Half a second is about five passes of the 30-frame swing at 300 frames a second, yet
        // swing raises no Finished event.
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
        // One more frame is needed because the engine destroys objects only at the end of the
        // frame.
        yield return false;
        Assert.True(door == null);
    }

    [QnDTest]
    public IEnumerator LoopAndPingPongRaiseEachEventOncePerPass()
    {
        AnimSequenceBehaviour sequence = new GameObject("spinner").AddComponent<AnimSequenceBehaviour>();
        // At 60 frames a second, spin (0 to 10) takes about a sixth of a second per pass.
        sequence.FrameRate = 60f;
        // Frame 0 lies only in spin, so "first" never fires during bounce; frame 25 lies only in
        // bounce and frame 5 only in spin.
        sequence.AnimManifestText = "a 0 10 spin loop\na 20 30 bounce pingpong\ne 0 Key sp=first\ne 5 Key sp=mid\ne 25 Key sp=mid\ne 30 Key sp=last\n";
        List<string> keys = new List<string>();
        sequence.AnimationEventReceivedEvent += (s, anim, e) => keys.Add(e.stringParameter);

        // a loop passes its first frame again on each pass
        sequence.PlayAnim("spin", QueueMode.PlayNow);
        float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
        while (keys.Count(k => k == "mid") < 3 && Time.realtimeSinceStartup < limit) yield return false;
        // Each pass starts on frame 0 before it reaches frame 5, so three "mid" events come with
        // at least three "first" events.
        Assert.That(keys.Count(k => k == "first"), Is.AtLeast(3));

        // a ping-pong turns at its last frame once: up to it, back down and up again passes the middle three times
        keys.Clear();
        sequence.PlayAnim("bounce", QueueMode.PlayNow);
        while (keys.Count(k => k == "last") < 2 && Time.realtimeSinceStartup < limit) yield return false;
        // Bounce from 20 up to 30 gives mid and last, back down to 20 gives mid, and up again
        // gives mid and last; the turn at 30 raises "last" only once.
        Assert.That(keys, Is.EqualTo(new[] { "mid", "last", "mid", "mid", "last" }));
        Object.Destroy(sequence.gameObject);
    }

    // An MP4 header: a movie of the given length (mvhd) with a video track of the given size (tkhd).
    private static byte[] Mp4(int milliseconds, int width, int height)
    {
        // In an mvhd of version 0, the timescale is stored at offset 12 and the duration at offset
        // 16; a duration of 1000 at a timescale of 1000 is one second.
        byte[] mvhd = new byte[100];
        Put(mvhd, 12, 1000);
        Put(mvhd, 16, milliseconds);
        // In a tkhd of version 0, width and height sit at offsets 76 and 80 as 16.16 fixed point,
        // so a width of 64 is written as 64 << 16 = 0x00400000.
        byte[] tkhd = new byte[84];
        Put(tkhd, 76, width << 16);
        Put(tkhd, 80, height << 16);
        // Nests the boxes as ftyp, then moov holding mvhd and trak holding tkhd; the byte sizes
        // come out as 12 + (8 + 108 + 100) = 228.
        return Concat(Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom")), Box("moov", Box("mvhd", mvhd), Box("trak", Box("tkhd", tkhd))));
    }

    private static byte[] Box(string type, params byte[][] parts)
    {
        // Wraps its parts in an MP4 box: a 4-byte big-endian size that counts the 8-byte header,
        // then the 4-letter type, then the body; "ftyp" with "isom" becomes 12 bytes.
        byte[] body = Concat(parts);
        byte[] box = new byte[8 + body.Length];
        Put(box, 0, box.Length);
        System.Text.Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
        body.CopyTo(box, 8);
        return box;
    }

    private static byte[] Concat(params byte[][] parts)
    {
        // Joins the arrays end to end in order; with no parts it returns an empty array.
        List<byte> all = new List<byte>();
        foreach (byte[] part in parts)
        {
            all.AddRange(part);
        }
        return all.ToArray();
    }

    private static void Put(byte[] data, int at, int value)
    {
        // Writes the value big-endian, high byte first; 1000 becomes 00 00 03 E8.
        data[at] = (byte)(value >> 24);
        data[at + 1] = (byte)(value >> 16);
        data[at + 2] = (byte)(value >> 8);
        data[at + 3] = (byte)value;
    }

    [QnDTest]
    public IEnumerator VideoPanoShowsTheVideoOnItsSphere()
    {
        ArpTestFolder arp = new ArpTestFolder("videopano").Png("key.png", 2, 2, Color.red);
        File.WriteAllBytes(Path.Combine(arp.Dir, "clip.mp4"), Mp4(1000, 64, 32));
        // A pano with no picture of its own whose only child is a 3D video with a key-frame
        // texture, so the sphere's texture can come only from the video.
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
        // Before the pano is shown, the sphere's material has no texture at all.
        Assert.Null(sphere.mainTexture);
        // Shown straight through the controller's InteractionRequest rather than through the page.
        Assert.True(((ARPScenePlayer)arp.Controller).InteractionRequest("vidpano", "Pano", "Show"));
        Assert.NotNull(videoTex);
        // Checked with no yield after Show, so the video's texture is put on the sphere's material
        // within the request itself.
        Assert.AreSame(videoTex, sphere.mainTexture);

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext())
        {
            yield return false;
        }
    }
}
