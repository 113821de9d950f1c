using eldalio.Tests;

// No test of its own: the running app's info (ARPAppHelper.CurrentAppInfo) is read off the engine stand-in, and
// ARPManifestParserTests take an app info through the rules that use it (the manifest's override conditions).
[QnDTestFixture]
public class AppInfoTests {
}
