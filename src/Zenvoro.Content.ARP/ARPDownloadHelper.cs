/*
 * Builds outgoing web request URLs by appending query parameters that describe the platform,
 * device model, OS, app version, install ID, build number, Unity version and a cache-busting
 * value. DownloadPreparationLogic rewrites the caller's url and headers in place before a
 * download. It turns an If-Modified-Since header into a since= parameter, sets the User-Agent and
 * Connection headers, and then appends the standard parameters. CreateTextRequestOp and
 * MergeStandardParams use the same GenerateURLParamsString. That method adds only the parameters
 * the URL's query does not already contain, and AppendParams joins everything with the right
 * separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using belmevel.Internal;
using Zenvoro.Content;
using Zenvoro.Content.Cache;
using UnityEngine;

namespace Zenvoro.Content.ARP {
    public static class ARPDownloadHelper
    {
        public static void DownloadPreparationLogic(ref string url, ref byte[] postData, ref Dictionary<string, string> headers)
        {
            // The match can be anywhere in the URL. The method returns before headers are touched,
            // so a null headers dictionary stays null for local requests.
            if (url.Contains("file://"))
            {
                //local requests need nothing other than their file path.
                return;
            }
            string cachedDate = null;
            // The value is taken out of the headers, so it is not sent as a header. It travels as
            // the since= query parameter instead.
            if (headers != null && headers.ContainsKey("If-Modified-Since"))
            {
                cachedDate = headers["If-Modified-Since"];
                headers.Remove("If-Modified-Since");
            }
            // headers is a ref parameter, so the caller receives the newly created dictionary.
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }

            //for UniWebBridge
            headers["User-Agent"] = ARPAppHelper.GenerateCustomUserAgentString();
            headers["Connection"] = "CLOSE";
            
            if (!String.IsNullOrEmpty(cachedDate))
            {
                // Only spaces are encoded. Commas, colons and other characters in the value are
                // appended as they are.
                cachedDate = cachedDate.Replace(" ", "%20"); //was having issues sending the a magislash ..GMT, with no spaces, a Plus is ok.
                url = AppendParams(url, string.Format("since={0}", cachedDate));
            }
            // The parameters are generated from the URL after since= has been added, so any
            // parameter already in its query is not added twice.
            string dlParamsPart = GenerateURLParamsString(url);
            url = AppendParams(url, dlParamsPart);
        }

        public static TextRequestOp CreateTextRequestOp(string forUrl, bool mergeStandardParams, byte[] postData = null)
        {
            if (mergeStandardParams)
            {
                forUrl = MergeStandardParams(forUrl);
            }
            // TextRequestOp calls this factory with the URL to fetch. Each call creates a new
            // UniWebBridge and uses the postData captured here.
            return new TextRequestOp(forUrl, (cb_url) => {
                    var retWebInterf = new UniWebBridge();
                    // UsePost is set only when a body is given. Without one it is left as
                    // UniWebBridge sets it.
                    if (postData != null)
                    {
                        retWebInterf.UsePost = true;
                    }
                    retWebInterf.Start(cb_url, postData, new Dictionary<string, string> {
                                { "User-Agent", ARPAppHelper.GenerateCustomUserAgentString() },
                                { "Connection", "CLOSE" }
                        });
                    return retWebInterf;
                });
        }

        /// <summary>
        /// With no URL there are no existing parameters to skip, so every available parameter is
        /// included, along with a new cb value.
        /// </summary>
        public static string GetStandardURLParamsString()
        {
            return GenerateURLParamsString(null);
        }

        public static string MergeStandardParams(string ontoURL)
        {
            // A null or empty URL gives an empty string rather than a bare parameter string.
            if (string.IsNullOrEmpty(ontoURL))
            {
                return string.Empty;
            }
            return AppendParams(ontoURL, GenerateURLParamsString(ontoURL));
        }

        private static string GenerateURLParamsString(string curUrl)
        {
            string ret = string.Empty;
            List<string> needsParam = new List<string>();
            string finalParams;
            int urlParamBegin = !string.IsNullOrEmpty(curUrl) ? curUrl.IndexOf('?') : -1;
            if (urlParamBegin != -1 && urlParamBegin + 1 < curUrl.Length)
            {
                finalParams = "&" + curUrl.Substring(urlParamBegin + 1);
            }
            else
            {
                finalParams = string.Empty;
            }

            string curPlat = GetCurrentPlatformName();
            if (!String.IsNullOrEmpty(curPlat) && !(finalParams.Contains("&platform=")))
            {
                needsParam.Add(string.Format("platform={0}", curPlat));
            }
            // Device model and OS strings are escaped with Uri.EscapeDataString because they can
            // contain spaces. The platform and version values are not escaped.
            string curdeviceModel = SystemInfo.deviceModel;
            if (!String.IsNullOrEmpty(curdeviceModel) && !finalParams.Contains("&sd="))
            {
                needsParam.Add(string.Format("sd={0}", Uri.EscapeDataString(curdeviceModel)));
            }
            string curOSVers = SystemInfo.operatingSystem;
            if (!String.IsNullOrEmpty(curOSVers) && !finalParams.Contains("&so="))
            {
                needsParam.Add(string.Format("so={0}", Uri.EscapeDataString(curOSVers)));
            }
            string curVersName = GetCurrentVersionName();
            if (!string.IsNullOrEmpty(curVersName) && !finalParams.Contains("&v="))
            {
                needsParam.Add(string.Format("v={0}", curVersName));
            }
            // Unlike the parameters above, d and vb are added without checking their values for
            // emptiness.
            string curGUID = ZenvoroVersion.GetUniqueInstallGUID();
            if (!finalParams.Contains("&d="))
            {
                needsParam.Add(string.Format("d={0}", curGUID));
            }
            int buildNum = ARPAppHelper.CurrentAppInfo.GetARPBuildNumber();
            if (!finalParams.Contains("&vb="))
            {
                needsParam.Add(string.Format("vb={0}", buildNum));
            }
            IMajMinBuildInfo curUnityVersion = ARPAppHelper.CurrentAppInfo.GetUnityVersion();
            if (curUnityVersion != null && !finalParams.Contains("&uv="))
            {
                needsParam.Add(string.Format("uv={0}", curUnityVersion.ToString()));
            }
            //cacheBustVal is last, so we don't have to worry about inserting it in the middle of a parameter.
            if (!finalParams.Contains("&cb="))
            {
                // Ticks and a random number from 0 to 99 are joined with no separator. For
                // example, ticks 638000000000000000 and 42 give "cb=63800000000000000042".
                needsParam.Add(string.Format("cb={0}{1}", DateTime.Now.Ticks, UnityEngine.Random.Range(0, 100)));
            }
            // Each entry gets a leading '&' and the first one is removed on return. For example,
            // ["platform=ios", "vb=7"] becomes "&platform=ios&vb=7" and then "platform=ios&vb=7".
            needsParam.ForEach((s) => {
                    ret += "&" + s;
                });
            return !string.IsNullOrEmpty(ret) ? ret.Substring(1) : string.Empty;
        }

        public static string GetCurrentPlatformName()
        {
            // Only iOS and Android map to a name. Any other platform gives an empty string, and
            // the platform parameter is then left out.
            ContentPlatform curPlat = ARPAppHelper.CurrentAppInfo.GetPrimaryPlatform();
            switch (curPlat)
            {
                case ContentPlatform.iOS: return "ios";
                case ContentPlatform.Android: return "android";
            }
            return string.Empty;
        }

        public static string GetCurrentVersionName()
        {
            IMajMinBuildInfo curARPVers = ARPAppHelper.CurrentAppInfo.GetPrimaryARPVersion();
            // A missing version or a negative major number gives an empty string, so no v=
            // parameter is added.
            if (curARPVers == null || curARPVers.MajorNumber < 0)
            {
                return string.Empty;
            }
            // Major 3 with minor 2 gives "3.2". Major 3 with no minor gives "3".
            return string.Format("{0}{1}", curARPVers.MajorNumber, curARPVers.MinorNumber.HasValue ? "." + curARPVers.MinorNumber.Value : string.Empty);
        }

        public static string AppendParams(string url, string paramStr)
        {
            if (string.IsNullOrEmpty(url)) { return string.Empty; }
            if (string.IsNullOrEmpty(paramStr)) { return url; }
            // Leading '&' and '?' are stripped so they are not doubled by the separator chosen
            // below.
            paramStr = paramStr.TrimStart(new char[] { '&', '?' });
            string baseFormatString;
            // For example, "a" plus "x=1" gives "a?x=1", "a?b=2" gives "a?b=2&x=1", and "a?b=2&"
            // gives "a?b=2&x=1".
            if (!url.Contains("?"))
            {
                baseFormatString = "{0}?{1}";
            }
            else if (!url.EndsWith("&"))
            {
                baseFormatString = "{0}&{1}";
            }
            else
            {
                baseFormatString = "{0}{1}";
            }
            return string.Format(baseFormatString, url, paramStr);
        }
    }
}
