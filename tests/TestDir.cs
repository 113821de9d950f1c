using System.IO;

/// <summary>
/// The folders a test writes in: gone before the test starts and after it ends.
/// </summary>
internal static class TestDir
{
    // The folder, with anything an earlier run left there removed.
    public static string Fresh(string path)
    {
        Remove(path);
        return path;
    }

    /// <summary>
    /// Folders that do not exist are skipped, so this can run on paths that were never made.
    /// Existing ones are deleted with everything in them.
    /// </summary>
    public static void Remove(params string[] paths)
    {
        foreach (string path in paths)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
