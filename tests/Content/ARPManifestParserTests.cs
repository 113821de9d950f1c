/*
 * Checks ARPManifestParser against manifests written out as XML in the tests. It covers typed
 * content and view configs, numbers read the same under any culture, a manifest built in code that
 * is written and read back, override conditions and their comparison operators, configs dropped as
 * disabled or for another platform, and a base directory applied to every path. Each parse matches
 * override conditions against App, the app info of an Android build of ARP 2.1 (build 120) on
 * Unity 5.3. OverrideApplies puts one condition into a tiny manifest, so the tests need no
 * manifest of their own.
 */
using System;
using System.Globalization;
using eldalio.Tests;
using UnityEngine;
using NUnit.Framework;

using Zenvoro.Content;
using Zenvoro.Content.ARP;

[QnDTestFixture]
public class ARPManifestParserTests {

    /// <summary>
    /// Used by two tests. Poster has two overrides: the Platform one holds for App, and the
    /// UnityVersion one (&gt;=99.0 against 5.3) does not. Stones sits inside a view and is not
    /// among the four content configs that GetAllContentConfigs returns.
    /// </summary>
    private const string SampleManifest = @"<?xml version=""1.0""?>
<Document>
  <VersionInfo>
    <ManifestInfo Name=""Sample""/>
    <ManifestVersion VersionNumber=""0""/>
    <PlatformVersion VersionNumber=""2""/>
  </VersionInfo>
  <ContentConfigs>
    <ContentConfig Name=""Poster"" Path=""images/poster.png"" ContentType=""texture"" ThreeD=""true"">
      <TransformConfig Position=""1,2,3""/>
      <OverrideCondition Platform=""android""><ContentMod Name=""PosterAndroid""/></OverrideCondition>
      <OverrideCondition UnityVersion="">=99.0""><ContentMod Path=""images/never.png""/></OverrideCondition>
    </ContentConfig>
    <ContentConfig Name=""Clip"" Path=""video/clip.mp4"" ContentType=""video"" Loop=""true"" KeyFrameTex=""video/clip.png""/>
    <AudioContentConfig Name=""Theme"" Path=""audio/theme.mp3"" ThreeD=""True"" MinD=""2.5"" MaxD=""40""/>
    <ContentConfig Name=""Room"" ContentType=""pano"" PrimaryTex=""pano/room.jpg"" PanoType=""cylinder"">
      <PanoHotspotConfig Name=""Door"" Path=""pano/door.png"" UVCoord=""0.25,0.5""/>
    </ContentConfig>
  </ContentConfigs>
  <ViewConfigs>
    <ViewConfig Name=""Main"" ViewType=""standardcamera"" SupportsInput=""true"">
      <CameraConfig FOV=""60""/>
      <CameraControlsConfig DefaultControlMode=""gyro""/>
    </ViewConfig>
    <ViewConfig Name=""AR"" ViewType=""vuforia"">
      <ContentConfig Name=""Stones"" Path=""targets/stones.xml"" ContentType=""qcardataset""/>
    </ViewConfig>
  </ViewConfigs>
</Document>";

    // An Android build of ARP 2.1 (build 120) on Unity 5.3
    private static readonly IARPAppInfo App = new ARPAppInfo(ContentPlatform.Android, new MajMinBuildInfo(2, 1), 120, new MajMinBuildInfo(5, 3));

    /// <summary>
    /// Array.Find gives null when no config has the name, so the callers' "as" casts give null as
    /// well.
    /// </summary>
    private static IContentConfig Find(IContentManifest manifest, string name) {
        return Array.Find(manifest.GetAllContentConfigs(), c => c.Name == name);
    }

    // Whether a content config's override with these condition attributes is applied for the app
    private static bool OverrideApplies(string conditionAttributes, IARPAppInfo app) {
        // The override can only rename Before to After, so a name of After shows that the
        // condition held. The config has no Enable or Platform attribute, so index 0 exists
        // whether or not the override holds.
        string xml = "<Document><ContentConfigs><ContentConfig Name=\"Before\" ContentType=\"webpage\">"
            + "<OverrideCondition " + conditionAttributes + "><ContentMod Name=\"After\"/></OverrideCondition>"
            + "</ContentConfig></ContentConfigs></Document>";
        return ARPManifestParser.ManifestFromText(xml, app).GetAllContentConfigs()[0].Name == "After";
    }

    [QnDTest]
    public void TestParsesTypedConfigsAndOverrides() {
        IARPManifest manifest = ARPManifestParser.ManifestFromText(SampleManifest, App);

        Assert.AreEqual("Sample", manifest.ContentName);
        Assert.AreEqual(4, manifest.GetAllContentConfigs().Length);

        // the Platform override holds and renames it; the UnityVersion one does not hold
        IContentConfig_Texture tex = Find(manifest, "PosterAndroid") as IContentConfig_Texture;
        Assert.NotNull(tex, "texture config, renamed by the override that holds");
        // If the failing override had been applied, the path would be images/never.png.
        Assert.AreEqual("images/poster.png", tex.RelativeFilePath, "the override that doesn't hold is not applied");
        Assert.AreEqual(true, tex.ThreeD);
        Assert.That(tex.TransformConfig.Position, Is.EqualTo(new Vector3(1, 2, 3)));

        IContentConfig_Video video = Find(manifest, "Clip") as IContentConfig_Video;
        // Loop="true" and a KeyFrameTex attribute make both flags true.
        Assert.True(video.Loop && video.ApplyKeyFrameTex);

        IContentConfig_Audio audio = Find(manifest, "Theme") as IContentConfig_Audio;
        // An AudioContentConfig element gives an audio config. ThreeD="True", with a capital T,
        // still reads as true.
        Assert.True(audio.ThreeDSound);
        // MinD and MaxD are read into MinDistance and MaxDistance.
        Assert.AreEqual(2.5f, audio.MinDistance);
        Assert.AreEqual(40f, audio.MaxDistance);

        IContentConfig_Pano pano = Find(manifest, "Room") as IContentConfig_Pano;
        // The lower-case "cylinder" is read as PanoType.Cylinder.
        Assert.AreEqual(PanoType.Cylinder, pano.PanoType);
        IContentConfig_PanoHotspot hotspot = pano.ChildConfigs[0] as IContentConfig_PanoHotspot;
        Assert.AreEqual("Door", hotspot.Name);
        // The hotspot's Parent is the pano config object itself.
        Assert.AreSame(pano, hotspot.Parent);
        Assert.That(hotspot.UVCoord, Is.EqualTo(new Vector2(0.25f, 0.5f)));

        IViewConfig[] views = manifest.GetAllViewConfigs();
        IViewConfig_StandardCamera cam = views[0] as IViewConfig_StandardCamera;
        Assert.True(cam.ShouldGenerateCamera && cam.SupportsInput == true);
        Assert.AreEqual(60f, cam.CameraConfig.FOV);
        // The controls config is expected at index 1, after the CameraConfig, in the order the XML
        // gives them. "gyro" is read as CameraControlMode.Gyro.
        Assert.AreEqual(CameraControlMode.Gyro, (cam.ComponentConfigs[1] as ICameraControlsConfig).DefaultControlMode);
        IViewConfig_Vuforia ar = views[1] as IViewConfig_Vuforia;
        // The data set's name is the file name of targets/stones.xml, without its directory or
        // extension.
        Assert.AreEqual("stones", ar.DataSetConfigs[0].DataSetName);
    }

    [QnDTest]
    public void TestReadsPanoNumbersWhateverTheCulture() {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try {
            // German writes 2,5 for 2.5, so reading "2.5" with the current culture would give the
            // wrong numbers or fail. All five pano numbers must still come out as written.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            IContentConfig_Pano pano = ARPManifestParser.ManifestFromText("<Document><ContentConfigs><ContentConfig Name=\"Room\" ContentType=\"pano\""
                + " Radius=\"2.5\" HorizontalDegrees=\"180.5\" ImageNorthBearing=\"12.5\" VerticalRatio=\"0.5\" ImagePivot=\"0.25\"/></ContentConfigs></Document>", App)
                .GetAllContentConfigs()[0] as IContentConfig_Pano;
            Assert.That(new[] { pano.Radius, pano.HorizontalDegrees, pano.ImageNorthBearing, pano.VerticalRatio, pano.ImagePivot },
                Is.EqualTo(new[] { 2.5f, 180.5f, 12.5f, 0.5f, 0.25f }));
        } finally {
            // The finally block puts the culture back even when the assert throws, so later tests
            // run under the culture they started with.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [QnDTest]
    public void TestWrittenManifestReadsBack() {
        ARPManifest manifest = new ARPManifest();
        ARPManifestInfo info = new ARPManifestInfo();
        info.Platform = ContentPlatform.iOS;
        manifest.SetVersionInfo(info);
        ContentConfig_Texture tex = new ContentConfig_Texture();
        tex.SetName("Poster");
        // The path is given with the base directory /base. The read-back expects the relative
        // part, with its space, and not a path joined to /base.
        tex.SetPath("images/my poster.png", "/base");
        manifest.AddContentConfig(tex);
        ContentConfig_Video video = new ContentConfig_Video();
        video.SetName("Clip");
        video.SetUrl("http://example.com/clip.mp4");
        manifest.AddContentConfig(video);
        ContentConfig_Audio audio = new ContentConfig_Audio();
        audio.SetName("Chime");
        audio.ThreeDSound = true;
        // MinDistance is left unset. The read-back expects 1f for it.
        audio.MaxDistance = 40f;
        manifest.AddContentConfig(audio);

        // The text is read back with App, an Android app, although the version info says iOS. The
        // three configs carry no Platform attribute, so all of them are kept.
        IARPManifest readBack = ARPManifestParser.ManifestFromText(ARPManifestParser.TextFromManifest(manifest), App);

        Assert.AreEqual(ContentPlatform.iOS, readBack.VersionInfo.Platform);
        IContentConfig[] configs = readBack.GetAllContentConfigs();
        Assert.AreEqual(3, configs.Length);
        Assert.True(configs[0] is IContentConfig_Texture && configs[0].Name == "Poster");
        Assert.AreEqual("images/my poster.png", configs[0].RelativeFilePath, "a relative path is written relative");
        Assert.True(configs[1] is IContentConfig_Video && configs[1].Name == "Clip");
        Assert.AreEqual("http://example.com/clip.mp4", configs[1].Url, "a url is written as the url");
        IContentConfig_Audio chime = configs[2] as IContentConfig_Audio;
        Assert.True(chime.ThreeDSound && chime.MaxDistance == 40f && chime.MinDistance == 1f, "audio as a ContentConfig");
    }

    [QnDTest]
    public void TestOverrideComparisonOperators() {
        Assert.True(OverrideApplies("UnityVersion=\"5.3\"", App), "no operator: equal");
        Assert.True(OverrideApplies("UnityVersion=\"=5.3\"", App), "=");
        Assert.False(OverrideApplies("UnityVersion=\"!=5.3\"", App), "!=");
        // Inside the C# string, &lt; and &gt; are the XML escapes for < and >. After parsing, the
        // attribute holds <5.4, and 5.3 < 5.4 holds.
        Assert.True(OverrideApplies("UnityVersion=\"&lt;5.4\"", App), "<");
        Assert.False(OverrideApplies("UnityVersion=\"&gt;5.3\"", App), ">");
        // A space between the operator and the version is allowed.
        Assert.True(OverrideApplies("UnityVersion=\"&lt;= 5.3\"", App), "<= with a space");
        Assert.False(OverrideApplies("UnityVersion=\"&gt;=6.0\"", App), ">=");
        // A version with no minor number compares major numbers only, so 5 <= 5 holds although 5.3
        // is above 5.0.
        Assert.True(OverrideApplies("UnityVersion=\"&lt;=5\"", App), "no minor number: major only");
        // "!" on its own is not an operator, so the condition fails instead of matching.
        Assert.False(OverrideApplies("UnityVersion=\"!5.3\"", App), "unknown operator");
        // ARP 2.1 against "2" compares major only, so it holds. The next line fails because 2.1 is
        // not above 2.1.
        Assert.True(OverrideApplies("ARPVersion=\"2\"", App), "ARP version, major only");
        Assert.False(OverrideApplies("ARPVersion=\"&gt;2.1\"", App), "ARP version");
        // Build compares the build number 120 as a whole number: 120 >= 100.
        Assert.True(OverrideApplies("Build=\"&gt;=100\"", App), "build");
        Assert.False(OverrideApplies("UnityVersion=\"five\"", App), "not a version");
        Assert.True(OverrideApplies("Platform=\"=android\"", App), "platform with an operator");
        Assert.False(OverrideApplies("Platform=\"!=android\"", App), "not this platform");
        Assert.True(OverrideApplies("Platform=\"!=ios\"", App), "not another platform");
        // Platforms only take = and !=, so > makes the condition fail.
        Assert.False(OverrideApplies("Platform=\"&gt;ios\"", App), "platforms have no order");
    }

    [QnDTest]
    public void TestOverrideConditionsMustAllHold() {
        Assert.False(OverrideApplies("Platform=\"ios\"", App), "other platform");
        Assert.False(OverrideApplies("Platform=\"android\" UnityVersion=\"4\"", App), "one of two fails");
        // An attribute that names no known condition makes the override fail instead of being
        // ignored.
        Assert.False(OverrideApplies("Color=\"red\"", App), "unknown condition");

        IARPAppInfo noBuild = new ARPAppInfo(ContentPlatform.Android, new MajMinBuildInfo(2, 1), -1, new MajMinBuildInfo(5, 3));
        // A build of -1 stands for an unknown build number. Then even >=0 fails.
        Assert.False(OverrideApplies("Build=\"&gt;=0\"", noBuild), "no build number known");
    }

    [QnDTest]
    public void TestSkipsDisabledAndOtherPlatformConfigs() {
        // Off is disabled directly. Mod is disabled by an override that holds on Android. IOS is
        // for another platform. Only On is kept, and the disabled view is dropped too.
        string xml = "<Document><ContentConfigs>"
            + "<ContentConfig Name=\"Off\" ContentType=\"webpage\" Enable=\"0\"/>"
            + "<ContentConfig Name=\"Mod\" ContentType=\"webpage\"><OverrideCondition Platform=\"android\"><ContentMod Enable=\"0\"/></OverrideCondition></ContentConfig>"
            + "<ContentConfig Name=\"IOS\" ContentType=\"webpage\" Platform=\"ios\"/>"
            + "<ContentConfig Name=\"On\" ContentType=\"webpage\" Enable=\"1\"/>"
            + "</ContentConfigs><ViewConfigs><ViewConfig Name=\"View\" ViewType=\"standardcamera\" Enable=\"0\"/></ViewConfigs></Document>";

        IARPManifest manifest = ARPManifestParser.ManifestFromText(xml, App);

        IContentConfig[] configs = manifest.GetAllContentConfigs();
        Assert.AreEqual(1, configs.Length);
        Assert.AreEqual("On", configs[0].Name);
        Assert.AreEqual(0, manifest.GetAllViewConfigs().Length);
    }

    [QnDTest]
    public void TestBaseDirectoryReachesEveryPath() {
        IARPManifest manifest = ARPManifestParser.ManifestFromText(SampleManifest, App);

        // The base directory is set after parsing, and it still reaches paths that were parsed
        // earlier.
        manifest.SetBaseDirectory("/data/arp");

        Assert.AreEqual("file:///data/arp/video/clip.png", (Find(manifest, "Clip") as IContentConfig_Video).KeyFrameTexUrl);
        IContentConfig_Pano pano = Find(manifest, "Room") as IContentConfig_Pano;
        Assert.AreEqual("file:///data/arp/pano/room.jpg", pano.PrimaryTexUrl);
        Assert.AreEqual("file:///data/arp/pano/door.png", pano.ChildConfigs[0].Url, "child config");
        IViewConfig_Vuforia ar = manifest.GetAllViewConfigs()[1] as IViewConfig_Vuforia;
        Assert.AreEqual("/data/arp/targets/stones.xml", ar.XMLFilepaths[0], "view config's dataset");
        Assert.AreEqual("/data/arp/targets/stones.dat", ar.DatFilepaths[0]);
    }
}
