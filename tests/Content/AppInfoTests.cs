using System;
using eldalio.Tests;
using UnityEngine;
using NUnit.Framework;

using Zenvoro.Content;
using Zenvoro.Content.ARP;

[QnDTestFixture]
public class AppInfoTests {

    [QnDTest]
    public void TestCurrentAppInfoIsTheRunningEngine() {
        IARPAppInfo app = ARPAppHelper.CurrentAppInfo;

        // the stand-in engine is the editor on Windows, Unity 5.3.4f1, app version 1.0
        Assert.AreEqual(ContentPlatform.Windows, app.GetPrimaryPlatform());
        Assert.AreEqual(new MajMinBuildInfo(5, 3), app.GetUnityVersion());
        Assert.AreEqual(new MajMinBuildInfo(1, 0), app.GetPrimaryARPVersion());
        Assert.AreEqual(-1, app.GetARPBuildNumber(), "no build number known");
    }

    [QnDTest]
    public void TestHandlesOnlyItsOwnPlatform() {
        IARPAppInfo app = new ARPAppInfo(ContentPlatform.iOS, new MajMinBuildInfo(1), 1, new MajMinBuildInfo(5, 3));

        Assert.True(app.CanHandlePlatform(ContentPlatform.iOS));
        Assert.False(app.CanHandlePlatform(ContentPlatform.Android));
        Assert.False(app.CanHandlePlatform(ContentPlatform.Unknown));
    }
}
