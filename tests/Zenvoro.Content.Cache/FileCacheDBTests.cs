using eldalio.Tests;

namespace Zenvoro.Content.Cache {
// No test of its own: the file cache keeps its records on disk, and FileCacheManagerTests find them again through another manager.
[QnDTestFixture]
public class FileCacheDBTests {
}
}
