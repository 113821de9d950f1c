/*
 * Tests PlayerPrefsBridge, whose instances are grouped by the name given to the constructor.
 * Changes made through one bridge are stored, and seen by new bridges of the group, only after
 * Save. Rollback returns the bridge to the last saved state.
 */
using eldalio.Tests;
using NUnit.Framework;
using Zenvoro.Content.Cache;

namespace belmevel.Internal
{
    [QnDTestFixture]
    public class BelmevelPrefsTests
    {
        [QnDTest]
        public void BelmevelPrefsTests_BridgeSavesAndRollsBack()
        {
            PlayerPrefsBridge bridge = new PlayerPrefsBridge("testPrefs");
            // Clears whatever an earlier run left in the group, so GetAllKeys below lists only
            // this test's keys.
            bridge.DeleteAllKeys();
            bridge.SetValue("kept", "1");
            bridge.SetValue("dropped", "2");
            bridge.Save();

            PlayerPrefsBridge other = new PlayerPrefsBridge("testPrefs");
            Assert.That(other.GetValue("kept"), Is.EqualTo("1"), "a saved value is read by a new bridge of the group");
            Assert.False(new PlayerPrefsBridge("otherPrefs").HasValue("kept"), "another group doesn't see it");

            bridge.SetValue("kept", "changed");
            Assert.True(bridge.RemoveKey("dropped"), "removing a known key says true");
            Assert.That(new PlayerPrefsBridge("testPrefs").GetValue("kept"), Is.EqualTo("1"), "an unsaved change is not stored");

            bridge.Rollback();
            Assert.That(bridge.GetValue("kept"), Is.EqualTo("1"), "Rollback drops the unsaved change");
            // The keys come back in the order they were first set, kept before dropped.
            Assert.That(bridge.GetAllKeys(), Is.EqualTo(new[] { "kept", "dropped" }), "Rollback brings back the removed key");

            bridge.RemoveKey("dropped");
            bridge.Save();
            Assert.That(new PlayerPrefsBridge("testPrefs").GetAllKeys(), Is.EqualTo(new[] { "kept" }), "a saved removal is stored");
            Assert.That(bridge.GetValue("dropped", "default"), Is.EqualTo("default"), "a missing key gives the default");
        }
    }
}
