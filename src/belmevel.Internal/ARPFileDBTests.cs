/*
 * Tests that an ARPFileDB stores entries keyed by ID and returns them with the same field values.
 * The test clears the database, saves two entries one after the other, then saves the first again
 * with its Version, Path and LastModified set to null. After each step it compares the IDs from
 * All() and the entries from FindEntry with the inputs. Setup and teardown both call RemoveData
 * between the listener registration calls.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Zenvoro.Content;


using Assert = NUnit.Framework.Assert;

using TestSetup = eldalio.Tests.QnDSetupAttribute ;
using TestTearDown = eldalio.Tests.QnDTearDownAttribute ;
using Test = eldalio.Tests.QnDTestAttribute ;
using TestFixture = eldalio.Tests.QnDTestFixtureAttribute ;
using Is = NUnit.Framework.Is;


namespace belmevel.Internal {

[TestFixture]
public class ARPFileDBTests
{
	public ARPFileDBTests()
	{
	}

	[TestSetup]
	public void InitTester()
	{
		RegisterListeners();
		RemoveData();
	}
	[TestTearDown]
	public void WindUpTester()
	{
		UnregisterListeners();
		RemoveData();
	}

	[Test]
	public System.Collections.IEnumerator ARPFileDBTests_BasicCacheTests()
	{
		string msgPrefix = null;

		// Inputs are built in the test. The outputs below are only ever what the database returns.
		ARPFileDBEntry
			item_i_1 = null,	// input
			item_i_2 = null;

		IARPFileDBEntry
			item_o_1 = null,
			item_o_2 = null;
		ARPFileDB db = null;


		item_i_1 = new ARPFileDBEntry();
		item_i_1.ID = "S1";
		item_i_1.Version = new MajMinBuildInfo(1);
		item_i_1.ItemType = ARPFileDBEntryType.Zip;
		item_i_1.Path = "P1";
		item_i_1.LastModified = (new DateTime(2001,1,1,1,1,1, DateTimeKind.Utc));

		item_i_2 = new ARPFileDBEntry();
		item_i_2.ID = "S2";
		item_i_2.Version = new MajMinBuildInfo(2,0);
		item_i_2.ItemType = ARPFileDBEntryType.Unknown;
		item_i_2.Path = "P2";
		item_i_2.LastModified = (new DateTime(2001,1,1,1,1,1, DateTimeKind.Utc));


		// Test 1

		db = new ARPFileDB(Application.temporaryCachePath + "/Tests/ARPFileDB");

		// A null ID list means the database must be empty. IDs from All() are compared by
		// DBTestUtil.AssertIDsMatch.
		System.Action<string[], string> assertFoundIDs =
			(cb_ExpectedIDs,cb_prefixMsg) => {
				if(cb_ExpectedIDs == null) cb_ExpectedIDs = new string[] {};
				DBTestUtil.AssertIDsMatch(
					cb_prefixMsg,
					(from c in db.All() select c.ID).ToArray(),
					cb_ExpectedIDs);
			};

		// The outputs are not live views, so this must be called again after every Save before the
		// outputs are checked.
		System.Action assignVals =() =>
			{
				item_o_1 = db.FindEntry(item_i_1.ID);
				item_o_2 = db.FindEntry(item_i_2.ID);
			};


		// Clears entries left in the cache directory by earlier runs so Test1 starts empty.
		db.RemoveAll();
		msgPrefix = "Test1: ";

		assertFoundIDs(null, msgPrefix);
		assignVals();

		// On an empty database, FindEntry returns null for both IDs.
		Assert.Null(item_o_1, msgPrefix+"should have item_o_1" );
		Assert.Null(item_o_2, msgPrefix+"should have item_o_2" );


		msgPrefix = "Test2: ";
		Assert.True(db.Save(item_i_1), msgPrefix + " should be able to save item_i_1");

		assertFoundIDs(new [] { item_i_1.ID }, msgPrefix);
		assignVals();

		Assert.NotNull(item_o_1, msgPrefix+"should have item_o_1" );
		Assert.Null(item_o_2, msgPrefix+"should have item_o_2" );


		AssertEntriesMatch(item_o_1,item_i_1, msgPrefix+"should have matching item_o_1");
		// Here item_o_2 is null while item_i_2 is not, so the null check inside AssertEntriesMatch
		// fails and this assertion passes.
		AssertEntriesDontMatch(item_o_2,item_i_2, msgPrefix+"should have matching item_o_2");



		msgPrefix = "Test3: ";
		Assert.True(db.Save(item_i_2), msgPrefix + " should be able to save item_i_2");

		assertFoundIDs(new [] { item_i_1.ID,  item_i_2.ID }, msgPrefix);
		assignVals();
		Assert.NotNull(item_o_1, msgPrefix+"should have item_o_1" );
		Assert.NotNull(item_o_2, msgPrefix+"should have item_o_2" );
		AssertEntriesMatch(item_o_1,item_i_1, msgPrefix+"should have matching item_o_1");
		AssertEntriesMatch(item_o_2,item_i_2, msgPrefix+"should have matching item_o_2");


		msgPrefix = "Test4: ";
		// Saving the same ID again must replace the stored entry rather than add one. The ID list
		// stays at two, and the null fields must read back as null.
		item_i_1.Version = null;
		item_i_1.Path = null;
		item_i_1.LastModified = null;

		Assert.True(db.Save(item_i_1), msgPrefix + " should be able to save item_i_1");

		assertFoundIDs(new [] { item_i_1.ID, item_i_2.ID }, msgPrefix);
		assignVals();
		Assert.NotNull(item_o_1, msgPrefix+"should have item_o_1" );
		Assert.NotNull(item_o_2, msgPrefix+"should have item_o_2" );
		AssertEntriesMatch(item_o_1,item_i_1, msgPrefix+"should have matching item_o_1");
		AssertEntriesMatch(item_o_2,item_i_2, msgPrefix+"should have matching item_o_2");
	

		// All steps run without waiting, and the iterator form only satisfies the test runner.
		yield break;		
	}




	void RegisterListeners()
	{
	}

	void UnregisterListeners()
	{
	}

	/// <summary>
	/// Passes when AssertEntriesMatch throws. The bare catch also swallows exceptions other than
	/// assertion failures.
	/// </summary>
	void AssertEntriesDontMatch(IARPFileDBEntry a, IARPFileDBEntry b, string msgPrefix)
	{
		bool pass = false;
		try { AssertEntriesMatch(a,b,msgPrefix); pass = true; }
		catch { };
		if(pass)
			Assert.True(false, msgPrefix + " entries were expected not to match");
	}

	/// <summary>
	/// Both entries must be null or both non-null. When both are null it returns without comparing
	/// fields; otherwise each field is compared with NUnit equality.
	/// </summary>
	void AssertEntriesMatch(IARPFileDBEntry a, IARPFileDBEntry b, string msgPrefix)
	{
		Assert.That((a==null),Is.EqualTo(b==null),msgPrefix+" both entries should match null");

		if(a == null) return;
		Assert.That(a.ID,Is.EqualTo(b.ID),msgPrefix+" ID should match");
		Assert.That(a.Version,Is.EqualTo(b.Version),msgPrefix+" Version should match");
		Assert.That(a.ItemType,Is.EqualTo(b.ItemType),msgPrefix+" ItemType should match");
		Assert.That(a.LastModified,Is.EqualTo(b.LastModified),msgPrefix+" LastModified should match");
		Assert.That(a.Path,Is.EqualTo(b.Path),msgPrefix+" Path should match" + ": \n" + (a.Path));
	}
	void RemoveData()
	{
	}


}

}
