using System.Collections;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;

/// <summary>
/// An audio config loads on its own (SceneContentLoadOp) into a copy of the SceneAudio prefab set as configured,
/// whose sound its interaction plays, pauses and stops, until it is unloaded.
/// </summary>
[QnDTestFixture]
public class SceneContentAudioTests
{
    [QnDTest]
    public IEnumerator AudioContentPlaysAsConfigured()
    {
        ArpTestFolder arp = new ArpTestFolder("audio").File("voice.ogg", "OggS");
        IContentConfig config = arp.Manifest(
            "<AudioContentConfig Name=\"voice\" Path=\"voice.ogg\" ContentType=\"audio\" ThreeD=\"1\" MinD=\"2\" MaxD=\"40\"/>")
            .GetAllContentConfigs()[0];

        SceneContentLoadOp op = new SceneContentLoadOp(config);
        while (op.MoveNext())
        {
            yield return false;
        }
        Assert.Null(op.Error);
        GameObject voice = ArpTestFolder.GameObjectOf(op.LoadedContent);
        Assert.That(voice.name, Is.EqualTo("voice"));
        Assert.NotNull(voice.GetComponent<AudioSource>());
        SceneAudioBehaviour sound = voice.GetComponent<SceneAudioBehaviour>();
        Assert.That(new object[] { sound.threeD, sound.minDistance, sound.maxDistance, sound.volume, sound.loop },
            Is.EqualTo(new object[] { true, 2f, 40f, 1f, false }));

        // it starts playing on its first frame, as audio does by default
        yield return false;
        Assert.True(sound.IsPlaying);
        Assert.True(op.LoadedContent.InteractionRequest("Audio", "Pause"));
        Assert.False(sound.IsPlaying);
        Assert.True(op.LoadedContent.InteractionRequest("Audio", "Play"));
        Assert.True(sound.IsPlaying);
        Assert.True(op.LoadedContent.InteractionRequest("Audio", "Stop"));
        Assert.False(sound.IsPlaying);

        IContentUnloadOp unload = op.LoadedContent.GetUnloadOp();
        while (unload.MoveNext())
        {
            yield return false;
        }
        yield return false;
        Assert.True(voice == null);
        Assert.False(op.LoadedContent.InteractionRequest("Audio", "Play"));
    }
}
