/*
 * Maps UnityPathType values to Unity application directories and lists the files in a directory.
 * The listing can include subdirectories, filter by extension and return paths relative to the
 * search root.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Zenvoro.Content {
    public class UnityPathHelper {
        public UnityPathHelper() {
        }

        public static string GetDirectory(UnityPathType forPathType) {
            switch (forPathType) {
                case UnityPathType.Assets: return Application.dataPath;
                // Removes the last seven characters, the length of "/Assets", from dataPath to get
                // the project folder.
                case UnityPathType.Project: return Application.dataPath.Substring(0, Application.dataPath.Length - "/Assets".Length);
                case UnityPathType.StreamingAssets: return Application.streamingAssetsPath;
                case UnityPathType.TempCache: return Application.temporaryCachePath;
                // Any other path type gives an empty string.
                default: return string.Empty;
            }
        }

        public static string[] FindAllFiles(UnityPathType inPathDir, bool recursive, bool relative, params string[] extensions) {
            var targPath = GetDirectory(inPathDir);
            return FindAllFiles(targPath, recursive, relative, extensions);
        }

        public static string[] FindAllFiles(string inDir, bool recursive, bool relative, params string[] extensions) {
            List<string> resFiles = new List<string>();
            var allFiles = GetFilepathsOutOfDirectory(inDir, recursive);
            resFiles.AddRange(allFiles.Where((f) => {
                // A null or empty extension list keeps every file. Matching uses
                // Path.GetExtension, which includes the dot and is case-sensitive here: ".png"
                // matches "a.png", but "png" and ".PNG" do not.
                return extensions == null || extensions.Length <= 0 || extensions.Any((e) => {
                    return e == Path.GetExtension(f);
                });
            }));
            if (relative) {
                // The extra character removes the separator after the root. For example, root
                // "/data" and file "/data/sub/a.txt" give "sub/a.txt".
                int baseCharLen = inDir.Length + 1;
                for (int i = 0; i < resFiles.Count; ++i) {
                    resFiles[i] = resFiles[i].Substring(baseCharLen);
                }
            }
            return resFiles.ToArray();
        }



        public static string[] GetFilepathsOutOfDirectory(string dir, bool recursive) {
            List<string> retFiles = new List<string>();
            // A directory's own files come before those of its subdirectories, which are visited
            // depth-first.
            retFiles.AddRange(Directory.GetFiles(dir));
            if (recursive) {
                string[] dirs = Directory.GetDirectories(dir);
                foreach (var d in dirs) {
                    retFiles.AddRange(GetFilepathsOutOfDirectory(d, recursive));
                }
            }
            return retFiles.ToArray();
        }
    }
}
