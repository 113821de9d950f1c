/*
 * Checks how ContentConfig builds its file path and URL from a base directory and a relative file,
 * and how its two-way parent/child links behave. TestSettingPaths changes one path part at a time
 * on a single config and checks every derived value after each change. TestChildren takes six
 * named configs through a series of reshapes: parent assignment, reset, adding, failed adding,
 * removal and cloning. After every step it checks each node's Parent and its ordered ChildConfigs.
 * The private helpers hold those checks and compare a clone with its source, field by field and
 * then recursively.
 */
using System;
using eldalio.Tests;
using UnityEngine;
using NUnit.Framework;

using Zenvoro;
using Zenvoro.Content;

[QnDTestFixture]
public class ContentConfigTests {

    /// <summary>
    /// Shared factory that returns a fresh config with only its name set, so each node in
    /// TestChildren starts with no parent and no children.
    /// </summary>
    private static Func<string,ContentConfig> NewConfig =
        cb_name => {
            ContentConfig config = new ContentConfig();
            config.SetName(cb_name);
            return config;
        };

    public ContentConfigTests() {
    }

    /// <summary>
    /// Each test builds its own configs, so there is no shared state to prepare between tests.
    /// </summary>
    [QnDSetup]
    public void Setup() {
    }

    /// <summary>
    /// Each step changes one part of the path and re-checks all four derived values, so a setter
    /// that forgets to refresh another value is caught.
    /// </summary>
    [QnDTest]
    public void TestSettingPaths() {
        // Builds the config directly instead of through NewConfig, so the name setter is checked
        // here on its own.
        ContentConfig config = new ContentConfig();
        config.SetName("Chocolate");
        Assert.True(config.Name == "Chocolate", "That name was set correctly");

        config.SetPath("MyFile.txt", "MyBaseDir/CoolDir");

        Assert.That(config.RelativeFilePath, Is.EqualTo("MyFile.txt"), "That setting path worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/CoolDir/MyFile.txt"), "That setting path worked correctly - FullFilePath");
		Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/CoolDir/MyFile.txt"), "That setting path worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting path worked correctly - IsExplicitlyUrl");

        // change base direcory for same filename
        config.SetBaseDirectory("MyBaseDir/LameDir");
        
        // Only the base directory changed, so the relative file stays the same while the full path
        // and the Url are rebuilt under "MyBaseDir/LameDir".
        Assert.That(config.RelativeFilePath, Is.EqualTo("MyFile.txt"), "That setting base dir worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/LameDir/MyFile.txt"), "That setting base dir worked correctly - FullFilePath");
		Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/LameDir/MyFile.txt"), "That setting base dir worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting base dir worked correctly - IsExplicitlyUrl");

        // change relative file path
        config.SetRelativeFilePath("UrFile.txt");

        // The new relative file is joined to the base directory kept from the previous step.
        Assert.That(config.RelativeFilePath, Is.EqualTo("UrFile.txt"), "That setting relative path worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/LameDir/UrFile.txt"), "That setting relative path worked correctly - FullFilePath");
		Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/LameDir/UrFile.txt"), "That setting relative path worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting relative path worked correctly - IsExplicitlyUrl");
        
        // change file with special characters
        config.SetRelativeFilePath("A File.txt");

        Assert.That(config.RelativeFilePath, Is.EqualTo("A File.txt"), "That setting relative path with a space worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/LameDir/A File.txt"), "That setting relative path with a space worked correctly - FullFilePath");
		// The space is percent-encoded only in the Url ("A%20File.txt"); RelativeFilePath and
		// FullFilePath keep the raw space.
		Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/LameDir/A%20File.txt"), "That setting relative path with a space worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting relative path with a space worked correctly - IsExplicitlyUrl");

        // set explicit url
        config.SetUrl("file://MyBaseDir/CoolDir/MyFile.txt");
        
        // An explicit URL replaces the path form: both path values become empty or null, the URL
        // is stored exactly as given, and IsExplicitlyUrl turns true.
        Assert.True(string.IsNullOrEmpty(config.RelativeFilePath), "That setting a url worked correctly - RelativeFilePath");
        Assert.True(string.IsNullOrEmpty(config.FullFilePath), "That setting a url worked correctly - FullFilePath");
        Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/CoolDir/MyFile.txt"), "That setting a url worked correctly - Url");
        Assert.True(config.IsExplicitlyUrl, "That setting a url worked correctly - IsExplicitlyUrl");
    }

    /// <summary>
    /// The steps depend on each other, because each section starts from the tree the section before
    /// it left behind.
    /// </summary>
    [QnDTest]
    public void TestChildren() {
        // Prefixed to every assertion message so a failure shows which section of the scenario
        // broke.
        string msgPrefix = string.Empty;

        ContentConfig a = NewConfig("a");
        ContentConfig b = NewConfig("b");
        ContentConfig c = NewConfig("c");
        ContentConfig d = NewConfig("d");
        ContentConfig e = NewConfig("e");
        ContentConfig f = NewConfig("f");
        // Stays null until the cloning section at the end.
        ContentConfig clone = null;

        // Starting config.
        msgPrefix = "Initially: ";
        Assert.That(a.Name, Is.EqualTo("a"), msgPrefix + "a content name");
        Assert.That(b.Name, Is.EqualTo("b"), msgPrefix + "b content name");
        Assert.That(c.Name, Is.EqualTo("c"), msgPrefix + "c content name");
        Assert.That(d.Name, Is.EqualTo("d"), msgPrefix + "d content name");
        Assert.That(e.Name, Is.EqualTo("e"), msgPrefix + "e content name");
        Assert.That(f.Name, Is.EqualTo("f"), msgPrefix + "f content name");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(null), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(null), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(null), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(null), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(null), msgPrefix + "f parent");
        // Called with no expected children, which asserts that the node has zero ChildConfigs (or
        // null, treated as empty).
        AssertChildren(msgPrefix, a);
        AssertChildren(msgPrefix, b);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d);
        AssertChildren(msgPrefix, e);
        AssertChildren(msgPrefix, f);
        
        // First ordering.
        msgPrefix = "First ordering: ";
        // Assigning Parent must also put the node into the parent's ChildConfigs, which the
        // AssertChildren calls below check. The result is the chain a/b/c/d/e/f.
        b.Parent = a;
        c.Parent = b;
        d.Parent = c;
        e.Parent = d;
        f.Parent = e;
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(c), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c, d);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Branch config: a/b,d
        msgPrefix = "a/b,d: ";
        // Moving d to a must take d out of c's children and append it after b under a; e and f
        // stay under d.
        d.Parent = a;
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(a), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        // Child order is insertion order: b was attached before d, so a's children read b, d.
        AssertChildren(msgPrefix, a, b, d);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Fail setting parent of a to a child node.
        msgPrefix = "Fail set parent to child node: ";
        // f is a descendant of a, so this would form a cycle. The assignment is expected to be
        // ignored without throwing, and the tree stays exactly as it was.
        a.Parent = f;
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(a), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b, d);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Fail setting parent to same node.
        msgPrefix = "Fail set parent to same node: ";
        // A node cannot be its own parent. As with the cycle case, the assignment is dropped
        // without an exception.
        a.Parent = a;
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(a), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b, d);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Reset.
        msgPrefix = "Reset";
        // Setting every node's child list to an empty array must also clear each former child's
        // Parent. That is why every Parent reads null afterwards, although no Parent was assigned
        // directly.
        a.SetChildConfigs(new IContentConfig[]{});
        b.SetChildConfigs(new IContentConfig[]{});
        c.SetChildConfigs(new IContentConfig[]{});
        d.SetChildConfigs(new IContentConfig[]{});
        e.SetChildConfigs(new IContentConfig[]{});
        f.SetChildConfigs(new IContentConfig[]{});
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(null), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(null), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(null), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(null), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(null), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a);
        AssertChildren(msgPrefix, b);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d);
        AssertChildren(msgPrefix, e);
        AssertChildren(msgPrefix, f);

        // Add children one by one.
        msgPrefix = "Default ordering by add: ";
        // AddChild reports success as a bool and links both ways, giving the same chain as the
        // Parent assignments above.
        Assert.True(a.AddChild(b), msgPrefix + "a.AddChild");
        Assert.True(b.AddChild(c), msgPrefix + "b.AddChild");
        Assert.True(c.AddChild(d), msgPrefix + "c.AddChild");
        Assert.True(d.AddChild(e), msgPrefix + "d.AddChild");
        Assert.True(e.AddChild(f), msgPrefix + "e.AddChild");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(c), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c, d);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Fail adding.
        msgPrefix = "Fail adding: ";
        // Every call here names the node itself or one of its ancestors, so each would form a
        // cycle. AddChild must return false and leave the tree as it was.
        Assert.False(b.AddChild(a), msgPrefix + "b.AddChild(a)");
        Assert.False(b.AddChild(b), msgPrefix + "b.AddChild(b)");
        Assert.False(c.AddChild(a), msgPrefix + "c.AddChild(a)");
        Assert.False(c.AddChild(b), msgPrefix + "c.AddChild(b)");
        Assert.False(c.AddChild(c), msgPrefix + "c.AddChild(c)");
        Assert.False(d.AddChild(a), msgPrefix + "d.AddChild(a)");
        Assert.False(d.AddChild(b), msgPrefix + "d.AddChild(b)");
        Assert.False(d.AddChild(c), msgPrefix + "d.AddChild(c)");
        Assert.False(e.AddChild(a), msgPrefix + "e.AddChild(a)");
        Assert.False(e.AddChild(b), msgPrefix + "e.AddChild(b)");
        Assert.False(e.AddChild(c), msgPrefix + "e.AddChild(c)");
        Assert.False(e.AddChild(d), msgPrefix + "e.AddChild(d)");
        Assert.False(e.AddChild(e), msgPrefix + "e.AddChild(e)");
        Assert.False(f.AddChild(a), msgPrefix + "f.AddChild(a)");
        Assert.False(f.AddChild(b), msgPrefix + "f.AddChild(b)");
        Assert.False(f.AddChild(c), msgPrefix + "f.AddChild(c)");
        Assert.False(f.AddChild(d), msgPrefix + "f.AddChild(d)");
        Assert.False(f.AddChild(e), msgPrefix + "f.AddChild(e)");
        Assert.False(f.AddChild(f), msgPrefix + "f.AddChild(f)");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(c), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c, d);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Branch config: a/b,d by  adding.
        msgPrefix = "a/b,d by adding: ";
        // Adding a node that already has a parent moves it: d leaves c and is appended after b
        // under a, matching the earlier Parent-based branch.
        Assert.True(a.AddChild(d), msgPrefix + "b.AddChild(a)");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(a), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b, d);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Add to reset ordering.
        msgPrefix = "Reset to default ordering by add: ";
        // Adding d back under c moves it out of a again, which restores the plain chain.
        Assert.True(c.AddChild(d), msgPrefix + "c.AddChild");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(c), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c, d);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Remove non-children.
        msgPrefix = "Cannot remove non-children: ";
        // RemoveChild succeeds only for a direct child. Grandchildren such as c under a,
        // ancestors, and the node itself all return false with no change.
        Assert.False(a.RemoveChild(a), msgPrefix + "a.RemoveChild(a)");
        Assert.False(a.RemoveChild(c), msgPrefix + "a.RemoveChild(c)");
        Assert.False(a.RemoveChild(d), msgPrefix + "a.RemoveChild(d)");
        Assert.False(a.RemoveChild(e), msgPrefix + "a.RemoveChild(e)");
        Assert.False(a.RemoveChild(f), msgPrefix + "a.RemoveChild(f)");
        Assert.False(b.RemoveChild(a), msgPrefix + "b.RemoveChild(a)");
        Assert.False(b.RemoveChild(b), msgPrefix + "b.RemoveChild(b)");
        Assert.False(b.RemoveChild(d), msgPrefix + "b.RemoveChild(d)");
        Assert.False(b.RemoveChild(e), msgPrefix + "b.RemoveChild(e)");
        Assert.False(b.RemoveChild(f), msgPrefix + "b.RemoveChild(f)");
        Assert.False(c.RemoveChild(a), msgPrefix + "c.RemoveChild(a)");
        Assert.False(c.RemoveChild(b), msgPrefix + "c.RemoveChild(b)");
        Assert.False(c.RemoveChild(c), msgPrefix + "c.RemoveChild(c)");
        Assert.False(c.RemoveChild(e), msgPrefix + "c.RemoveChild(e)");
        Assert.False(c.RemoveChild(f), msgPrefix + "c.RemoveChild(f)");
        Assert.False(d.RemoveChild(a), msgPrefix + "d.RemoveChild(a)");
        Assert.False(d.RemoveChild(b), msgPrefix + "d.RemoveChild(b)");
        Assert.False(d.RemoveChild(c), msgPrefix + "d.RemoveChild(c)");
        Assert.False(d.RemoveChild(d), msgPrefix + "d.RemoveChild(d)");
        Assert.False(d.RemoveChild(f), msgPrefix + "d.RemoveChild(f)");
        Assert.False(e.RemoveChild(a), msgPrefix + "e.RemoveChild(a)");
        Assert.False(e.RemoveChild(b), msgPrefix + "e.RemoveChild(b)");
        Assert.False(e.RemoveChild(c), msgPrefix + "e.RemoveChild(c)");
        Assert.False(e.RemoveChild(d), msgPrefix + "e.RemoveChild(d)");
        Assert.False(e.RemoveChild(e), msgPrefix + "e.RemoveChild(e)");
        Assert.False(f.RemoveChild(a), msgPrefix + "f.RemoveChild(a)");
        Assert.False(f.RemoveChild(b), msgPrefix + "f.RemoveChild(b)");
        Assert.False(f.RemoveChild(c), msgPrefix + "f.RemoveChild(c)");
        Assert.False(f.RemoveChild(d), msgPrefix + "f.RemoveChild(d)");
        Assert.False(f.RemoveChild(e), msgPrefix + "f.RemoveChild(e)");
        Assert.False(f.RemoveChild(f), msgPrefix + "f.RemoveChild(f)");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(c), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c, d);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Remove d: a/b/c.
        msgPrefix = "Remove d from c: ";
        // Removing d from c detaches only d: its Parent becomes null, and it keeps its own subtree
        // e/f as a separate tree.
        Assert.True(c.RemoveChild(d), msgPrefix + "c.RemoveChild(d)");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(null), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(e), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e, f);
        AssertChildren(msgPrefix, f);

        // Add f to d.
        msgPrefix = "Add f to d: ";
        // f moves from e into d's child list after e, so e is left with no children.
        Assert.True(d.AddChild(f), msgPrefix + "d.AddChild(f)");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(null), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(d), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e, f);
        AssertChildren(msgPrefix, e);
        AssertChildren(msgPrefix, f);

        // Add f to b.
        msgPrefix = "Add f to b: ";
        // Moving f across into a different tree (rooted at a instead of d) is allowed and appends
        // it after c.
        Assert.True(b.AddChild(f), msgPrefix + "b.AddChild(f)");
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "b parent");
        Assert.That(c.Parent, Is.EqualTo(b), msgPrefix + "c parent");
        Assert.That(d.Parent, Is.EqualTo(null), msgPrefix + "d parent");
        Assert.That(e.Parent, Is.EqualTo(d), msgPrefix + "e parent");
        Assert.That(f.Parent, Is.EqualTo(b), msgPrefix + "f parent");
        AssertChildren(msgPrefix, a, b);
        AssertChildren(msgPrefix, b, c, f);
        AssertChildren(msgPrefix, c);
        AssertChildren(msgPrefix, d, e);
        AssertChildren(msgPrefix, e);
        AssertChildren(msgPrefix, f);
        
        // Cloning config
        msgPrefix = "Clone A: ";
        // The copy constructor on a root: the clone is expected to have no parent, and its subtree
        // to match a's, node by node.
        clone = new ContentConfig(a);
        Assert.That(a.Parent, Is.EqualTo(null), msgPrefix + "a parent");
        Assert.That(clone.Parent, Is.EqualTo(null), msgPrefix + "clone parent");
        AssertConfigClonesMatch(msgPrefix, clone, a);

        msgPrefix = "Clone B: ";
        // Cloning b, which has a parent. The clone is expected to keep the same Parent reference
        // (a), and the source b is expected to stay under a.
        clone = new ContentConfig(b);
        Assert.That(b.Parent, Is.EqualTo(a), msgPrefix + "a parent");
        Assert.That(clone.Parent, Is.EqualTo(a), msgPrefix + "clone parent");
        // The last two arguments are the expected parents of the clone and of b, both a. Below the
        // top level, the helper expects each cloned child's Parent to be the clone itself rather
        // than a node of the source tree.
        AssertConfigClonesMatch(msgPrefix, clone, b, a, a);
    }

	/// <summary>
	/// Checks one node's children: the count, the order, and that each child's Parent points back
	/// at the node, so a link kept on only one side fails.
	/// </summary>
	private void AssertChildren(string msgPrefix, IContentConfig parentConfig, params IContentConfig[] expectedChildren) {
		Assert.NotNull(parentConfig, msgPrefix + "test parentConfig was not provided.");
		IContentConfig[] children = parentConfig.ChildConfigs;

		// A params argument can be null if the caller passes null explicitly, so both arrays are
		// turned into empty arrays before their lengths are compared.
		if (expectedChildren == null) {
			expectedChildren = new IContentConfig[]{};
		}
		if (children == null) {
			children = new IContentConfig[]{};
		}

		Assert.That(children.Length, Is.EqualTo(expectedChildren.Length), msgPrefix + "number of children");
		// The count was already asserted equal, so indexing expectedChildren with the children's
		// index stays in range.
		for (int i = 0; i < children.Length; i++) {
            IContentConfig child = children[i];
            IContentConfig expectedChild = expectedChildren[i];
			Assert.That(child, Is.EqualTo(expectedChild), msgPrefix + "child.");
			// This checks the back-reference, tying the parent's ChildConfigs to each child's
			// Parent.
			Assert.That(child.Parent, Is.EqualTo(parentConfig), msgPrefix + "child.Parent.");
		}
	}

    /// <summary>
    /// Recursively checks that a clone matches its source. The optional parents are what each
    /// top-level node's Parent is expected to be; in the recursion, the two nodes being compared
    /// are passed as the expected parents of their children.
    /// </summary>
    private void AssertConfigClonesMatch(string msgPrefix, IContentConfig a, IContentConfig b, IContentConfig aParent = null, IContentConfig bParent = null) {
		// When a is null, b must be null too. This closes the comparison for that pair.
		if (a == null) {
            Assert.Null(b, msgPrefix + "config 'a' was null.");
            return;
        }

        // The clone must be a different object from the source; a clone that is the same instance
        // would make every field check below pass for nothing.
        Assert.That(a, Is.Not.EqualTo(b), msgPrefix + "clones should not be same object.");
        Assert.NotNull(a, msgPrefix + "config 'a' was not provided.");
        Assert.NotNull(b, msgPrefix + "config 'b' was not provided.");
		// Compares the scalar fields of the two configs. Only FullFilePath is compared among the
		// path values.
		Assert.That(a.Name, Is.EqualTo(b.Name), msgPrefix + "a.Name.");
		Assert.That(a.Type, Is.EqualTo(b.Type), msgPrefix + "a.Type.");
		Assert.That(a.ContentLevel, Is.EqualTo(b.ContentLevel), msgPrefix + "a.ContentLevel.");
		Assert.That(a.FullFilePath, Is.EqualTo(b.FullFilePath), msgPrefix + "a.FullFilePath.");
		Assert.That(a.Platform, Is.EqualTo(b.Platform), msgPrefix + "a.Platform.");
		Assert.That(a.Parent, Is.EqualTo(aParent), msgPrefix + "a.Parent.");
		Assert.That(b.Parent, Is.EqualTo(bParent), msgPrefix + "b.Parent.");

		// Load instructions are compared as separate objects, so the clone must carry its own copy
		// with equal values, or both sides must have none.
		this.AssertLoadInstructionClonesMatch(msgPrefix + "loadInstructions: ", a.Instructions, b.Instructions);

		// A null child array is treated as empty, so a null list and an empty list count as the
		// same.
		IContentConfig[] aChildren = a.ChildConfigs ?? new IContentConfig[]{};
		IContentConfig[] bChildren = b.ChildConfigs ?? new IContentConfig[]{};
		Assert.That(aChildren.Length, Is.EqualTo(bChildren.Length), msgPrefix + "number of children");
		for (int i = 0; i < aChildren.Length; i++) {
            IContentConfig aChild = aChildren[i];
            IContentConfig bChild = bChildren[i];
            // Children are compared pairwise by index, so the clone must keep the source's child
            // order. Each pair is expected to point back at its own tree's node (a for the clone
            // side, b for the source side), which shows the children are cloned rather than
            // shared.
            this.AssertConfigClonesMatch(msgPrefix, aChild, bChild, a, b);
		}
    }

    /// <summary>
    /// Compares two load-instruction objects the same way as the configs: both null is accepted;
    /// otherwise they must be distinct objects with equal values.
    /// </summary>
    private void AssertLoadInstructionClonesMatch(string msgPrefix, IContentConfigLoadInstructions a, IContentConfigLoadInstructions b) {
		if (a == null) {
            Assert.Null(b, msgPrefix + "config 'a' was null.");
            return;
        }

        Assert.That(a, Is.Not.EqualTo(b), msgPrefix + "clones should not be same object.");
        Assert.NotNull(a, msgPrefix + "config 'a' was not provided.");
        Assert.NotNull(b, msgPrefix + "config 'b' was not provided.");
		// Only ActivateAfterLoad, AutoLoad and MaxNum are compared; any other members of the
		// instructions are not checked.
		Assert.That(a.ActivateAfterLoad, Is.EqualTo(b.ActivateAfterLoad), msgPrefix + "a.ActivateAfterLoad.");
		Assert.That(a.AutoLoad, Is.EqualTo(b.AutoLoad), msgPrefix + "a.AutoLoad.");
		Assert.That(a.MaxNum, Is.EqualTo(b.MaxNum), msgPrefix + "a.MaxNum.");
    }
}
