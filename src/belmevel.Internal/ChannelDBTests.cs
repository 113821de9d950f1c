/*
 * Round-trips ChannelDBEntry records through a ChannelDB stored under
 * temporaryCachePath/Tests/ChannelDB. The test clears the store, saves two fully populated
 * entries, and checks after each save that All() yields exactly the expected IDs and that
 * FindEntry returns field-for-field equal entries. It then re-saves the first entry with every
 * optional field null and expects those nulls back with the entry count unchanged. DBTestUtil
 * compares ID lists without regard to order.
 */
using System.Collections;
using System.Collections.Generic;
using eldalio.Tests;
using eldalio;

using NUnit.Framework;
using UnityEngine;
using belmevel.Internal;

namespace belmevel.Internal {
[QnDTestFixture]
public class ChannelDBTests {
	
    [QnDSetup]
    public void InitTester() {
        RegisterListeners();
        RemoveData();
    }

    [QnDTearDown]
    public void WindUpTester() {
        UnregisterListeners();
        RemoveData();
    }

    [QnDTest]
    public IEnumerator ChannelDBTests_BasicCacheTests() {

        string msgPrefix = null;

        ChannelDBEntry item_i_1 = null;
        ChannelDBEntry item_i_2 = null;

        IChannelDBEntry item_o_1 = null;
        IChannelDBEntry item_o_2 = null;

        ChannelDB db = null;

        item_i_1 = new ChannelDBEntry();
        item_i_1.ID = "C1";
        item_i_1.Name = "Name1";
        // The second argument is null here and 0 in item_i_2, so both forms must survive storage.
        item_i_1.Version = new Zenvoro.Content.MajMinBuildInfo(1, null);
        item_i_1.SceneIDs = new string[] { "S11", "S12", "S13" };
        item_i_1.ManifestID = "M1";
        // AddTicks(3) adds sub-millisecond precision, so the equality check on LastModified only
        // passes if the store keeps full tick resolution.
        item_i_1.LastModified = new System.DateTime(2001, 1, 1, 1, 1, 1, System.DateTimeKind.Utc).AddTicks(3);
        item_i_1.LastLoadedTime = new System.DateTime(2002, 1, 1, 1, 1, 1, System.DateTimeKind.Utc).AddTicks(3);

        item_i_2 = new ChannelDBEntry();
        item_i_2.ID = "C2";
        item_i_2.Name = "Name2";
        item_i_2.Version = new Zenvoro.Content.MajMinBuildInfo(2, 0);
        item_i_2.SceneIDs = new string[] { "S21", "S22", "S23" };
        item_i_2.ManifestID = "M2";
        item_i_2.LastModified = new System.DateTime(2001, 1, 1, 1, 1, 1, System.DateTimeKind.Utc);
        item_i_2.LastLoadedTime = new System.DateTime(2002, 1, 1, 1, 1, 1, System.DateTimeKind.Utc);

        db = new ChannelDB(UnityEngine.Application.temporaryCachePath + "/Tests/ChannelDB");

        // A null expected list is treated as empty, so an empty database must yield an empty ID
        // list, not null.
        System.Action<string[], string> assertFoundIDs = (cb_ExpectedIDs, cb_prefixMsg) => {
            if (cb_ExpectedIDs == null) { cb_ExpectedIDs = new string[0]; }

            DBTestUtil.AssertIDsMatch(
                cb_prefixMsg,
                System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(db.All(), (c)=>{ return c.ID; })),
                cb_ExpectedIDs
            );
        };

        // Re-reads both entries from the database after each step, so the asserts compare stored
        // data rather than the in-memory inputs.
        System.Action assignVals = () => {
            item_o_1 = db.FindEntry(item_i_1.ID);
            item_o_2 = db.FindEntry(item_i_2.ID);
        };

        // Init fresh
        db.RemoveAll();

        msgPrefix = "Test1: ";
        assertFoundIDs(null, msgPrefix);
        assignVals();

        // FindEntry is expected to return null for IDs that were never saved.
        Assert.Null(item_o_1, msgPrefix + "should have item_o_1");
        Assert.Null(item_o_2, msgPrefix + "should have item_o_2");

        msgPrefix = "Test2: ";
        Assert.True(db.Save(item_i_1), msgPrefix + " should be able to save item_i_1");

        assertFoundIDs(new string[] { item_i_1.ID }, msgPrefix);
        assignVals();

        Assert.NotNull(item_o_1, msgPrefix + "should have item_o_1");
        Assert.Null(item_o_2, msgPrefix + "should have item_o_2");

        AssertEntriesMatch(item_o_1, item_i_1, msgPrefix + "should have matching item_o_1");
        // item_o_2 is null while item_i_2 is not, so AssertEntriesMatch fails on the null-state
        // check and this inverted assert passes.
        AssertEntriesDontMatch(item_o_2, item_i_2, msgPrefix + "should have matching item_o_2");

        msgPrefix = "Test3: ";
        Assert.True(db.Save(item_i_2), msgPrefix + " should be able to save item_i_2");

        assertFoundIDs(new string[] { item_i_1.ID, item_i_2.ID }, msgPrefix);
        assignVals();

        Assert.NotNull(item_o_1, msgPrefix + "should have item_o_1");
        Assert.NotNull(item_o_2, msgPrefix + "should have item_o_2");

        AssertEntriesMatch(item_o_1, item_i_1, msgPrefix + "should have matching item_o_1");
        AssertEntriesMatch(item_o_2, item_i_2, msgPrefix + "should have matching item_o_2");

        msgPrefix = "Test4: ";
        item_i_1.Name = null;
        item_i_1.Version = null;
        item_i_1.SceneIDs = null;
        item_i_1.ManifestID = null;
        item_i_1.LastModified = null;
        item_i_1.LastLoadedTime = null;
        Assert.True(db.Save(item_i_1), msgPrefix + " should be able to save item_i_1");

        assertFoundIDs(new string[] { item_i_1.ID, item_i_2.ID }, msgPrefix);
        assignVals();

        Assert.NotNull(item_o_1, msgPrefix + "should have item_o_1");
        Assert.NotNull(item_o_2, msgPrefix + "should have item_o_2");

        AssertEntriesMatch(item_o_1, item_i_1, msgPrefix + "should have matching item_o_1");
        AssertEntriesMatch(item_o_2, item_i_2, msgPrefix + "should have matching item_o_2");

        yield break;
    }

    private void RegisterListeners() {}

    private void UnregisterListeners() {}

    /// <summary>
    /// Passes when AssertEntriesMatch throws anything at all, so the assert fails only if every
    /// field matches.
    /// </summary>
    private void AssertEntriesDontMatch(IChannelDBEntry a, IChannelDBEntry b, string msgPrefix) {
        bool works = false;
        try { AssertEntriesMatch(a, b, msgPrefix); works = true; }
        catch {}
        if (works) { Assert.True(false, msgPrefix + " entries were expected not to match"); }
    }

    private void AssertEntriesMatch(IChannelDBEntry a, IChannelDBEntry b, string msgPrefix) {
        // Fails unless both entries are null or both are non-null. When a is null, b is too, so
        // returning early is enough; past this point neither is null.
        Assert.That((a == null), Is.EqualTo(b == null), msgPrefix + " both entries should match null");
        if (a == null) { return; }

        Assert.That(a.ID, Is.EqualTo(b.ID), msgPrefix + " ID should match");
        Assert.That(a.Name, Is.EqualTo(b.Name), msgPrefix + " Name should match");
        Assert.That(a.Version, Is.EqualTo(b.Version), msgPrefix + " Version should match");
        // NUnit's Is.EqualTo compares arrays element by element, so SceneIDs match by content, and
        // two null arrays also match.
        Assert.That(a.SceneIDs, Is.EqualTo(b.SceneIDs), msgPrefix + " SceneIDs should match");
        Assert.That(a.ManifestID, Is.EqualTo(b.ManifestID), msgPrefix + " ManifestID should match");
        Assert.That(a.LastModified, Is.EqualTo(b.LastModified), msgPrefix + " LastModified should match");
        Assert.That(a.LastLoadedTime, Is.EqualTo(b.LastLoadedTime), msgPrefix + " LastLoadedTime should match");
    }

    private void RemoveData() {}
}

public class DBTestUtil {
	
    /// <summary>
    /// Sorts both lists before comparing, so {"C2","C1"} matches {"C1","C2"}. Duplicates still
    /// count toward the length check.
    /// </summary>
    public static void AssertIDsMatch(string msgPrefix, string[] foundIds, string[] expectedIds) {
        string[]
            foundIDsOrdered = foundIds == null ? null : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(foundIds, (s)=>{ return s; })),
            expectedIdsOrdered = expectedIds == null ? null : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(expectedIds, (s)=>{ return s; }));

        string debugString = string.Empty;
        debugString += "\n";
        debugString += "FoundIDs:\t{";
        // An empty or null list prints as bare braces, keeping failure messages readable.
        debugString += foundIDsOrdered != null && foundIDsOrdered.Length > 0 ? "\n\t'" + string.Join("',\n\t'", foundIDsOrdered) + "'" : string.Empty;
        debugString += "\n";
        debugString += "}";
        debugString += "\n";
        debugString += "ExpectedIDs:\t{";
        debugString += expectedIdsOrdered != null && expectedIdsOrdered.Length > 0 ? "\n\t'" + string.Join("',\n\t'", expectedIdsOrdered) + "'" : string.Empty;
        debugString += "\n";
        debugString += "}";

        Assert.That((foundIDsOrdered == null), Is.EqualTo(expectedIdsOrdered == null), msgPrefix + "should have matching null state." + debugString);
        if (foundIDsOrdered == null) { return; }

        // Both arrays are non-null here because the null states were checked equal and the found
        // list was not null.
        Assert.That(foundIDsOrdered.Length, Is.EqualTo(expectedIdsOrdered.Length), msgPrefix + "should have found the right amount of ids." + debugString);
        for (var i = 0; i != expectedIdsOrdered.Length; ++i) {
            Assert.That(foundIDsOrdered[i], Is.EqualTo(expectedIdsOrdered[i]), msgPrefix + "should have found id for: " + expectedIdsOrdered[i] + "." + debugString);
        }
    }
}

} // end namespace
