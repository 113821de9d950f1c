/*
 * Tests how a scene player routes interaction requests by path pattern. It builds a small tree of
 * scene contents, each holding one audio interaction stub that counts PlaySound calls, and a map
 * from each content to its stub. After each InteractionRequest, AssertPlaySoundCounters checks
 * that exactly the expected contents were played once and every other counter is still zero.
 * Counters are reset after each request so results do not carry over. The test ends by unloading
 * the player, yielding until it reports unloaded, and destroying its GameObject.
 */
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
using Zenvoro.Content.ARP;
using eldalio.Tests;

[TestFixture]
public class ScenePlayerTests
{
	public ScenePlayerTests()
	{
	}

	[TestSetup]
	public void Setup () {}

	/// <summary>
	/// Interaction stub whose only observable effect is a count of PlaySound calls. Pause and Stop
	/// do nothing, and GetUnloadOp returns null.
	/// </summary>
	private class TestSceneContentInteraction_Audio : ISceneContentInteraction, ISceneContentInteraction_Audio
	{
		/// <summary>
		/// Raised once per PlaySound call and set back to 0 only by ResetCounters.
		/// </summary>
		public int PlaySoundCounter = 0;
		public void PlaySound() { PlaySoundCounter++; }
		public void PauseSound() {  }
		public void StopSound() {  }
		public eldalio.Operations.ISimpleOp GetUnloadOp() { return null; }
		public void ResetCounters() { PlaySoundCounter = 0; }
	}
	/// <summary>
	/// Every listed key must be in the map. A listed key with a value must have exactly that count,
	/// while a null value skips the count check but still excludes that key from the zero check.
	/// Every unlisted entry must be 0, so calling with no expected values demands that all counters
	/// are 0.
	/// </summary>
	private void AssertPlaySoundCounters(string msgPrefix, Dictionary<SceneContent,ScenePlayerTests.TestSceneContentInteraction_Audio> interactionMap, params KeyValuePair<SceneContent,int?>[] expectedVals)
	{
		NUnit.Framework.Assert.NotNull(interactionMap, msgPrefix + "no input map provided");
		// A null params array is treated as no expectations, so the Any and Where checks below
		// need no null guard.
		if(expectedVals == null) { expectedVals = new KeyValuePair<SceneContent, int?>[] {}; }

		// Both lines are built as sorted "FullPath:count" lists so a failure message shows actual
		// and expected side by side, for example 'a/b1:1'. A null expectation prints as NULL.
		string fullmsg = ""
			+ "\nHave:\t['" + string.Join("','",interactionMap.Select(m=>@"" + m.Key.FullPath + ":" +(m.Value.PlaySoundCounter)).ToArray().OrderBy(c=>c).ToArray())+"']"
			+ "\nExp:\t['" + string.Join("','",(from m in expectedVals select @"" + m.Key.FullPath + ":" +(!m.Value.HasValue?"NULL":(""+m.Value.Value + ""))).ToArray().OrderBy(c=>c).ToArray())+"']"
			+ "\n";

		// Fails early if an expected content was never registered, which would otherwise throw a
		// KeyNotFoundException in the loop.
		NUnit.Framework.Assert.False(expectedVals.Any((v)=>!interactionMap.ContainsKey(v.Key)),msgPrefix+"could not find all expected vals in map"+fullmsg);

		for(int i = 0; i < expectedVals.Length; i++)
		{
			int? expectedVal = expectedVals[i].Value;
			if(expectedVal.HasValue)
			{
				NUnit.Framework.Assert.That(interactionMap[expectedVals[i].Key].PlaySoundCounter, Is.EqualTo(expectedVal.Value),
				                            msgPrefix + "expected PlaySoundCounter" + fullmsg);
			}
		}

		// Entries are matched to expectations by key, so a content listed with a null value is not
		// forced to 0 here.
		foreach(var m in interactionMap.Where((m)=>!expectedVals.Any((ev)=>ev.Key ==m.Key) ) )
		{
			NUnit.Framework.Assert.That(m.Value.PlaySoundCounter, Is.EqualTo(0),
			                            msgPrefix + "non expected value for " + m.Key.FullPath + " should be 0" + fullmsg);
		}
	}

	[Test]
	public System.Collections.IEnumerator TestInteractionRequests()
	{
		ARPScenePlayer player = null;
		SceneContent sc_a = null, sc_a_b1 = null, sc_a_b2 = null, sc_a_b1_c1 = null, sc_a_b1_c2 = null, sc_a_b1_c1_d1 = null, sc_b = null;
		Dictionary<SceneContent,ScenePlayerTests.TestSceneContentInteraction_Audio> interactionMap = null;

		// The lambda captures the interactionMap variable, not its value. The map is assigned
		// before the first createSC call, so Add does not run on null.
		System.Func<string, SceneContent, SceneContent> createSC = (cb_name, cb_parent) =>
		{
			SceneContent ctnt = new SceneContent_GameObject(null, true);
			ctnt.SetName(cb_name);
			var interaction = new TestSceneContentInteraction_Audio();
			ctnt.AddSceneContentInteraction(interaction);
			interactionMap.Add(ctnt,interaction);
			if(cb_parent !=null)
				cb_parent.AddChild(ctnt);
			return ctnt;
		};
		System.Action resetCounters = () =>
		{
			foreach(var m in interactionMap)
				m.Value.ResetCounters();
		};

		// -----------------------------
		// Test
		interactionMap = new Dictionary<SceneContent, TestSceneContentInteraction_Audio>();

		// Builds the tree a{b1{c1{d1}, c2}, b2} plus a separate root b. Only a and b are later
		// handed to the player.
		sc_a = createSC("a",null);
		sc_a_b1 = createSC("b1", sc_a);
		sc_a_b2 = createSC("b2", sc_a);
		sc_a_b1_c1 = createSC("c1", sc_a_b1);
		sc_a_b1_c2 = createSC("c2", sc_a_b1);
		sc_a_b1_c1_d1 = createSC("d1", sc_a_b1_c1);
		sc_b = createSC("b",null);


		player = ARPScenePlayer.Create("TestInteractionRequests");
		player.AddContent(sc_a);
		player.AddContent(sc_b);

		// Clears any counts before the first check, so the check expects every counter to be 0.
		resetCounters();
		AssertPlaySoundCounters("Initial test should be 0 ", interactionMap);

		// A bare name reaches only the root with that name, not its children.
		player.InteractionRequest("b", "Audio", "Play");
		AssertPlaySoundCounters("Call 'b' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_b,1));
		resetCounters();

		player.InteractionRequest("a", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a,1));
		resetCounters();

		// An empty path plays both roots but none of their descendants.
		player.InteractionRequest("", "Audio", "Play");
		AssertPlaySoundCounters("Call '' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a,1),new KeyValuePair<SceneContent,int?>(sc_b,1));
		resetCounters();


		// "b1" matches nothing because b1 is not a root, so nested contents need their full path.
		player.InteractionRequest("b1", "Audio", "Play");
		AssertPlaySoundCounters("Call 'b1' ", interactionMap);
		resetCounters();

		player.InteractionRequest("a/b1", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/b1' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1,1));
		resetCounters();

		player.InteractionRequest("a/b1/c1", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/b1/c1' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1));
		resetCounters();


		// Single Wildcard
		player.InteractionRequest("a/*", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/*' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b2,1));
		resetCounters();

		player.InteractionRequest("a/**", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/**' ", interactionMap,
		                        new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b2,1),
		                        new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1),
		                        new KeyValuePair<SceneContent,int?>(sc_a_b1_c1_d1,1));
		resetCounters();

		// The same single and double wildcard rules apply one level lower, under b1.
		player.InteractionRequest("a/b1/*", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/b1/*' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1));
		resetCounters();

		player.InteractionRequest("a/b1/**", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/b1/**' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c1_d1,1));
		resetCounters();

		// A star glued to a name without a slash matches the node itself plus its direct children:
		// a, b1 and b2, but not c1.
		player.InteractionRequest("a*", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a*' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a,1),new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b2,1));
		resetCounters();

		// Likewise, "a/b1*" gives b1 and its children c1 and c2, but not the grandchild d1.
		player.InteractionRequest("a/b1*", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/b1*' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1));
		resetCounters();

		// A double star glued to a name matches the node and all of its descendants.
		player.InteractionRequest("a**", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a**' ", interactionMap,
		                        new KeyValuePair<SceneContent,int?>(sc_a,1),new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b2,1),
		                        new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c1_d1,1));
		resetCounters();

		player.InteractionRequest("a/b1**", "Audio", "Play");
		AssertPlaySoundCounters("Call 'a/b1**' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c1_d1,1));
		resetCounters();

		// "*" reaches both roots and a's children. b has no children, so the result holds four
		// contents.
		player.InteractionRequest("*", "Audio", "Play");
		AssertPlaySoundCounters("Call '*' ", interactionMap,new KeyValuePair<SceneContent,int?>(sc_a,1),new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b2,1),new KeyValuePair<SceneContent,int?>(sc_b,1));
		resetCounters();



		// "**" reaches all seven contents.
		player.InteractionRequest("**", "Audio", "Play");
		AssertPlaySoundCounters("Call '**' ", interactionMap,
		                        new KeyValuePair<SceneContent,int?>(sc_a,1),new KeyValuePair<SceneContent,int?>(sc_a_b1,1),new KeyValuePair<SceneContent,int?>(sc_a_b2,1),
		                        new KeyValuePair<SceneContent,int?>(sc_a_b1_c1,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c2,1),new KeyValuePair<SceneContent,int?>(sc_a_b1_c1_d1,1),
		                        new KeyValuePair<SceneContent,int?>(sc_b,1));
		resetCounters();

		// Unloading may not finish at once, so the coroutine yields until IsUnloaded is true
		// before it destroys the player's GameObject.
		player.Unload();
		while(!player.IsUnloaded) yield return false;

		UnityEngine.Object.Destroy(player.gameObject);
	}

}
