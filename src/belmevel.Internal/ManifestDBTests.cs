/*
 * Tests that a ManifestDB stores, finds and lists ManifestDBEntry records by ID through one
 * coroutine-style test that runs in stages. The test builds two entries, clears the database, then
 * saves them one at a time. After each stage it re-reads the whole ID list and looks up each entry
 * again, then compares fields against the inputs. AssertEntriesMatch does the field comparison,
 * and AssertEntriesDontMatch inverts it. The last stage re-saves an entry with its nullable fields
 * cleared, to check that nulls round-trip and that the save replaces the stored entry with the
 * same ID.
 */
using Zenvoro.Content;
using eldalio.Tests;
using System;
using System.Collections;
using UnityEngine;
using NUnit.Framework;

using System.Linq;

using belmevel.Internal;

namespace belmevel.Internal
{
	[QnDTestFixture]
	public class ManifestDBTests 
	{
		public ManifestDBTests()
		{
		}

		#region Unity and test setup, teardown

		[QnDSetup]
		public void InitTester()
		{
			RegisterListeners();
			RemoveData();
		}

		[QnDTearDown]
		public void WindUpTester()
		{
			UnregisterListeners();
			RemoveData();
		}
		#endregion
		#region Test Scripts
		

		[QnDTest]
		public IEnumerator ManifestDBTests_BasicCacheTests()
		{
			string msgPrefix = null;
			var item_i_1 = new ManifestDBEntry();
			{
				item_i_1.ID = "S1";
				item_i_1.Version = new MajMinBuildInfo(1);
				item_i_1.IsOverride = false;
				item_i_1.LastModified = new DateTime(2001, 1, 1, 1, 1, 1, DateTimeKind.Utc);
				item_i_1.FileIDs = new string[]{ "F11", "F12", "F13" };
			}

			var item_i_2 = new ManifestDBEntry();
			{
				item_i_2.ID = "S2";
				item_i_2.Version = new MajMinBuildInfo(2, 0);
				item_i_2.IsOverride = true;
				item_i_2.LastModified = new DateTime(2001, 1, 1, 1, 1, 1, DateTimeKind.Utc);
				item_i_2.FileIDs = new string[]{ "F21", "F22", "F23" };
			}

			IManifestDBEntry item_o_1 = null;
			IManifestDBEntry item_o_2 = null;
			ManifestDB db = null;

			// The path is fixed, so the same database location is reused on every run; the
			// RemoveAll call further down keeps earlier runs from leaking into Test1.
			db = new ManifestDB(Application.temporaryCachePath + "/Tests/ManifestDB");
			// A null list of expected IDs is turned into an empty array, so Test1 can assert that
			// the store holds nothing.
			Action<string[], string> assertFoundIDs = delegate(string[] cb_ExpectedIDs, string cb_prefixMsg)
			{
				if (cb_ExpectedIDs == null)
				{
					cb_ExpectedIDs = new string[]{ };
				}
				DBTestUtil.AssertIDsMatch(cb_prefixMsg, db.All().Select(c => c.ID).ToArray(), cb_ExpectedIDs);
			};

			// The closure re-queries the database on every call, so item_o_1 and item_o_2 always
			// reflect the stage just finished rather than earlier lookups.
			Action assignVals = delegate()
			{
				item_o_1 = db.FindEntry(item_i_1.ID);
				item_o_2 = db.FindEntry(item_i_2.ID);
			};

			db.RemoveAll();

			msgPrefix = "Test1: ";
			assertFoundIDs(null, msgPrefix);
			assignVals();
			Assert.Null(item_o_1, msgPrefix + "should have item_o_1");
			Assert.Null(item_o_2, msgPrefix + "should have item_o_2");

			msgPrefix = "Test2: ";

			Assert.True(db.Save(item_i_1), msgPrefix + " should be able to save item_i_1");
			assertFoundIDs(new string[]{ item_i_1.ID }, msgPrefix);
			assignVals();
			Assert.NotNull(item_o_1, msgPrefix + "should have item_o_1");
			Assert.Null(item_o_2, msgPrefix + "should have item_o_2");
			AssertEntriesMatch(item_o_1, item_i_1, msgPrefix + "should have matching item_o_1");
			// item_o_2 is null here and item_i_2 is not, so the null check inside
			// AssertEntriesMatch throws, and AssertEntriesDontMatch counts that as a mismatch.
			AssertEntriesDontMatch(item_o_2, item_i_2, msgPrefix + "should have matching item_o_2");

			msgPrefix = "Test3: ";

			Assert.True(db.Save(item_i_2), msgPrefix + " should be able to save item_i_2");
			assertFoundIDs(new string[]{ item_i_1.ID, item_i_2.ID }, msgPrefix);
			assignVals();
			Assert.NotNull(item_o_1, msgPrefix + "should have item_o_1");
			Assert.NotNull(item_o_2, msgPrefix + "should have item_o_2");
			AssertEntriesMatch(item_o_1, item_i_1, msgPrefix + "should have matching item_o_1");
			AssertEntriesMatch(item_o_2, item_i_2, msgPrefix + "should have matching item_o_2");

			msgPrefix = "Test4: ";
			// The input entry is changed in place; the stored copy is fetched again afterwards, so
			// matching it proves the saved data now has these nulls.
			item_i_1.Version = null;
			item_i_1.LastModified = null;
			item_i_1.FileIDs = null;

			Assert.True(db.Save(item_i_1), msgPrefix + " should be able to save item_i_1");
			assertFoundIDs(new string[]{ item_i_1.ID, item_i_2.ID }, msgPrefix);
			assignVals();
			Assert.NotNull(item_o_1, msgPrefix + "should have item_o_1");
			Assert.NotNull(item_o_2, msgPrefix + "should have item_o_2");
			AssertEntriesMatch(item_o_1, item_i_1, msgPrefix + "should have matching item_o_1");
			AssertEntriesMatch(item_o_2, item_i_2, msgPrefix + "should have matching item_o_2");

			// All assertions run on the first MoveNext call, and the enumerator then ends without
			// yielding.
			yield break;
		}
		







		private void RegisterListeners()
		{
		}
		private void UnregisterListeners()
		{
		}

		#endregion

		#region Test Assertions

		/// <summary>
		/// The catch takes any exception from AssertEntriesMatch, not only assertion failures, so
		/// any throw at all counts as the entries differing.
		/// </summary>
		private void AssertEntriesDontMatch(IManifestDBEntry a, IManifestDBEntry b, string msgPrefix)
		{
			bool enteiesMatch;
			try
			{
				AssertEntriesMatch(a, b, msgPrefix);
				enteiesMatch = true;
			}
			catch
			{
				enteiesMatch = false;
			}

			if (enteiesMatch)
			{
				Assert.True(false, msgPrefix + " entries were expected not to match");
			}
		}


		private void AssertEntriesMatch(IManifestDBEntry a, IManifestDBEntry b, string msgPrefix)
		{
			// If exactly one entry is null this fails; if both are null the method returns at once
			// with nothing more to compare.
			Assert.That((a == null), Is.EqualTo(b == null), msgPrefix + " both entries should match null");
			if (a == null)
			{
				return;
			}

			Assert.That(a.ID, Is.EqualTo(b.ID), msgPrefix + " ID should match");
			Assert.That(a.Version, Is.EqualTo(b.Version), msgPrefix + " Version should match");
			Assert.That(a.IsOverride, Is.EqualTo(b.IsOverride), msgPrefix + " IsOverride should match");
			Assert.That(a.LastModified, Is.EqualTo(b.LastModified), msgPrefix + " LastModified should match");
			// NUnit's equality compares arrays element by element, so FileIDs must have the same
			// items in the same order, or both be null.
			Assert.That(a.FileIDs, Is.EqualTo(b.FileIDs), msgPrefix + " FileIDs should match");
		}


	

		#endregion
		#region Test Support
		private void RemoveData()
		{
		}
		#endregion
	}
}
