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
}
