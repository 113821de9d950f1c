/*
 * Parses a line-based animation manifest into a list of animation ranges and a list of animation
 * events. ManifestFromText reads the text line by line: lines that begin with 'a ' become AnimInfo
 * entries, and lines that begin with 'e ' become AnimEventData entries. After all lines are read,
 * each event without an explicit animation name is assigned to the first animation whose frame
 * range contains its key frame. Events that no range contains are dropped with a warning. The
 * accessors expose both lists as interface sequences.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Zenvoro;

namespace Zenvoro.Content
{
    public class AnimManifest
        : IAnimManifest {

        #region Data

        private const int ManifestVersionImplementation = 0;
        private int manVersion;

        /// <summary>
        /// Both lists are filled only by the static parser, in the order their lines appear in the
        /// text; that order decides which animation an unnamed event is matched to.
        /// </summary>
        private List<AnimInfo> animInfos = new List<AnimInfo>();
        private List<AnimEventData> eventInfos = new List<AnimEventData>();

        public AnimManifest()
        { }

        #endregion Data

        #region Accessors


        public int ManifestVersion
        {
            get
            {
                return manVersion;
            }
        }

        public IEnumerable<IAnimInfo> AnimInfos
        {
            get
            {
                // Select returns a deferred projection, so enumerating it later reflects the
                // list's contents at that time rather than a snapshot.
                return animInfos.Select(i => (IAnimInfo)i);
            }
        }

        public IEnumerable<IAnimEventData> AnimEventInfos
        {
            get
            {
                return eventInfos.Select(i => (IAnimEventData)i);
            }
        }

        #endregion Accessors

        #region Static Converters

        public static AnimManifest ManifestFromText(string manifestTxt)
        {
            return ManifestFromText_V0(manifestTxt);
        }

        #region Manifest Version 0

        private static AnimManifest ManifestFromText_V0(string manifestTxt)
        {
            var result = new AnimManifest();

            var delim = new[] { " " };

            var stringReader = new StringReader(manifestTxt);

            while (stringReader.Peek() != -1)
            {
                var readLine = stringReader.ReadLine();

                // Lines shorter than two characters cannot hold a two-character prefix. Lines
                // starting with '#' are comments; this check runs on the raw line, before
                // whitespace is collapsed.
                if (readLine.Length < 2)
                {
                    continue;
                }

                if (readLine[0] == '#')
                {
                    continue;
                }

                var removed = RemoveExcessWhiteSpace(readLine);

                if (removed.Length < 2)
                {
                    continue;
                }

                // The prefix is the first two characters, so 'a 0 30 walk' yields prefix 'a ' and
                // remainder '0 30 walk'. A line that begins with a space gets a prefix such as '
                // a' and falls to the default case.
                var prefix = removed.Substring(0, 2);
                var dirty = removed.Substring(2);

                while (dirty.Length > 0 && dirty[0] == ' ')
                {
                    dirty = dirty.Substring(1);
                }

                switch (prefix)
                {
                    // Anim
                    case "a ":
                        { 
                            // The expected fields are start frame, end frame, name and an optional
                            // wrap word; for example, 'a 0 30 walk loop' becomes AnimInfo('walk',
                            // 0, 30, WrapMode.Loop). A line with fewer than three fields is
                            // skipped, and continue here moves on to the next line of the outer
                            // while loop.
                            var animInfo = dirty.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);

                            if (animInfo.Length <= 2)
                            {
                                continue;
                            }

                            var animName = animInfo[2];
                            var wrapStr = animInfo.Length <= 3 ? string.Empty : animInfo[3];
                            UnityEngine.WrapMode wrapMode;
                            // Only the lowercase words once, loop and pingpong are recognised; a
                            // missing or different word gives WrapMode.Default.
                            switch (wrapStr)
                            {
                                case "once":
                                    wrapMode = WrapMode.Once;
                                    break;
                                case "loop":
                                    wrapMode = WrapMode.Loop;
                                    break;
                                case "pingpong":
                                    wrapMode = WrapMode.PingPong;
                                    break;
                                default:
                                    wrapMode = WrapMode.Default;
                                    break;
                            }

                            int st, end;

                            // A line whose start or end frame is not an integer is skipped without
                            // any log message.
                            if (!int.TryParse(animInfo[0], out st) 
                                || !int.TryParse(animInfo[1], out end))
                            {
                                continue;
                            }

                            var newAnimInfo = new AnimInfo(animName, st, end, wrapMode);

                            result.animInfos.Add(newAnimInfo);
                        }
                        break;
                    // Event
                    case "e ":
                        {
                            // The expected fields are a key frame and a function name, followed by
                            // optional key=value tokens. For example, 'e 12 OnStep ip=3 fp=0.5'
                            // gives key frame 12, function OnStep, int parameter 3 and float
                            // parameter 0.5. Because fields are split on spaces, an sp= value
                            // cannot contain a space.
                            var eventInfo = dirty.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);

                            if (eventInfo.Length <= 1)
                            {
                                continue;
                            }

                            var keyStr = eventInfo[0];
                            var funcName = eventInfo[1];

                            // optional
                            string anim = null;
                            string iStr = null;
                            string fStr = null;
                            string sStr = null;

                            // Unrecognised tokens are ignored, and if an option appears twice, the
                            // later token wins.
                            for (int i = 2; i < eventInfo.Length; i++)
                            {
                                var curInfo = eventInfo[i];
                                if (curInfo.StartsWith("an="))
                                {
                                    anim = curInfo.Substring(3);
                                }
                                else if (curInfo.StartsWith("ip="))
                                {
                                    iStr = curInfo.Substring(3);
                                }
                                else if (curInfo.StartsWith("fp="))
                                {
                                    fStr = curInfo.Substring(3);
                                }
                                else if (curInfo.StartsWith("sp="))
                                {
                                    sStr = curInfo.Substring(3);
                                }
                            }

                            var newEventInfo = new AnimEventData();

                            newEventInfo.SetAnimName(anim);
                            newEventInfo.SetFunctionName(funcName);

                            int key;
                            int intParam;
                            float floatParam;

                            // If the key frame does not parse, the event keeps key frame 0 rather
                            // than being rejected.
                            if (!string.IsNullOrEmpty(keyStr) && int.TryParse(keyStr, out key))
                            {
                                newEventInfo.SetKeyFrame(key);
                            }
                            if (!string.IsNullOrEmpty(iStr) && int.TryParse(iStr, out intParam))
                            {
                                newEventInfo.SetIntParam(intParam);
                            }
                            // Invariant culture makes '0.5' parse the same way on machines whose
                            // locale uses a comma as the decimal separator.
                            if (!string.IsNullOrEmpty(fStr) && float.TryParse(fStr, NumberStyles.Float, CultureInfo.InvariantCulture, out floatParam))
                            {
                                newEventInfo.SetFloatParam(floatParam);
                            }
                            if (!string.IsNullOrEmpty(sStr))
                            {
                                newEventInfo.SetStringParam(sStr);
                            }

                            result.eventInfos.Add(newEventInfo);
                        }
                        break;
                    // CommentTag
                    case "c ":
                        // 'c ' lines are comment tags and are skipped like '#' lines; any other
                        // prefix is logged and ignored.
                        continue;
                    default:
                        UnityEngine.Debug.Log("Cannot handle: " + readLine);
                        break;
                }
            }

            // Runs only after every line has been read, so events may appear before the animation
            // lines whose ranges contain them.
            for (int i = 0; i < result.eventInfos.Count; i++)
            {
                var curEvent = result.eventInfos[i];

                if (!string.IsNullOrEmpty(curEvent.AnimName))
                {
                    continue;
                }

                var frame = curEvent.KeyFrame;

                for (int j = 0; j < result.animInfos.Count; j++)
                {
                    int st = result.animInfos[j].StartKeyFrame;
                    int end = result.animInfos[j].EndKeyFrame;

                    // Ranges include both ends, and the first match in file order wins: with anims
                    // 0-30 and 30-60, an event at frame 30 goes to the first.
                    if (frame >= st && frame <= end)
                    {
                        curEvent.SetAnimName(result.animInfos[j].AnimName);
                        break;
                    }
                }

                if (string.IsNullOrEmpty(curEvent.AnimName))
                {
                    UnityEngine.Debug.LogWarning("Failed to find anim for event at: " +
                        curEvent.KeyFrame + ", function:" + curEvent.FunctionName);
                    // Decrementing i after RemoveAt makes the next iteration look at the element
                    // that shifted into this slot.
                    result.eventInfos.RemoveAt(i--);
                }
            }

            return result;
        }

        #endregion Manifest Version 0

        /// <summary>
        /// Repeats the replace because a single pass can leave pairs behind: three spaces become
        /// two, and a second pass makes one. Only spaces are collapsed, not tabs.
        /// </summary>
        private static string RemoveExcessWhiteSpace(string fromStr)
        {
            while (fromStr.LastIndexOf("  ") != -1)
            {
                fromStr = fromStr.Replace("  ", " ");
            }

            return fromStr;
        }

        #endregion Static Converters
    }
}
