/*
 * Loads an ARP folder with a one-second WAV and two audio configs, one of which points at a file
 * that does not exist. The test waits for the first sound to start and then stop, checking the
 * AudioSource settings taken from its config and that it plays for about the file's length.
 * Standard error is redirected to a StringWriter so the second sound's load failure can be found
 * in the log. The original writer is restored in finally before the folder is unloaded.
 */
using System;
using System.Collections;
using System.IO;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;

/// <summary>
/// An audio content plays its file on the SceneAudio prefab's AudioSource, set as configured, for the sound's length;
/// a file that can't be loaded is logged as an error and never plays.
/// </summary>
[QnDTestFixture]
public class SceneContentAudioTests
{
    [QnDTest]
    public IEnumerator AudioPlaysItsWavForItsLength()
    {
        // Writes tone.wav lasting one second; gone.wav is never written.
        ArpTestFolder arp = new ArpTestFolder("audio").Wav("tone.wav", 1f);
        TextWriter stderr = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            IEnumerator load = arp.Load(arp.Manifest(
                "<AudioContentConfig Name=\"tone\" Path=\"tone.wav\" ContentType=\"audio\" ThreeD=\"1\" MinD=\"2\" MaxD=\"40\"/>" +
                "<AudioContentConfig Name=\"gone\" Path=\"gone.wav\" ContentType=\"audio\"/>"));
            while (load.MoveNext()) yield return false;
            Assert.Null(arp.LoadError);
            AudioSource source = ArpTestFolder.GameObjectOf(arp.Content("tone")).GetComponent<AudioSource>();
            SceneAudioBehaviour tone = source.GetComponent<SceneAudioBehaviour>();
            SceneAudioBehaviour gone = ArpTestFolder.GameObjectOf(arp.Content("gone")).GetComponent<SceneAudioBehaviour>();

            // it plays once loaded, as audio does by default, for the sound's length
            float limit = Time.realtimeSinceStartup + ArpTestFolder.TimeLimit;
            // Bounded by the shared time limit in real time, so a sound that never starts fails
            // the test instead of hanging it.
            while (!tone.IsPlaying && Time.realtimeSinceStartup < limit)
            {
                yield return false;
            }
            float started = Time.time;
            // ThreeD=1 gives spatialBlend 1, MinD and MaxD give the two distances, and volume 1
            // with no loop are what the config leaves unset.
            Assert.That(new object[] { source.spatialBlend, source.minDistance, source.maxDistance, source.volume, source.loop },
                Is.EqualTo(new object[] { 1f, 2f, 40f, 1f, false }));
            while (tone.IsPlaying && Time.realtimeSinceStartup < limit)
            {
                yield return false;
            }
            // Measured in Time.time, with 0.6 to 1.5 seconds allowed around the one-second file
            // for frame timing.
            Assert.That(Time.time - started, Is.InRange(0.6f, 1.5f));

            Assert.That(log.ToString(), Does.Contain("[Error] SceneAudioBehaviour: could not load the sound at file://" + arp.Dir + "/gone.wav"));
            // The Play request itself is accepted, but the behaviour has no sound loaded, so it
            // stays silent.
            Assert.True(((ARPScenePlayer)arp.Controller).InteractionRequest("gone", "Audio", "Play"));
            Assert.False(gone.IsPlaying);
        }
        finally
        {
            Console.SetError(stderr);
        }

        IEnumerator unload = arp.Unload();
        while (unload.MoveNext()) yield return false;
    }
}
