// Part of the stand-in for the Unity engine: WWW downloads (http/https through HttpClient, file:// URLs
// and plain paths from disk, all on a background task that callers poll), WWWForm and AssetBundle.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private volatile bool done;
        private volatile float downloadProgress;
        private byte[] data = new byte[0];
        private string failure;
        private Dictionary<string, string> headersReceived = new Dictionary<string, string>();

        public WWW(string url)
            : this(url, null, null)
        {
        }

        // With post data the request is a POST, without it a GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Download(url, postData, headers));
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            get { return done ? 1f : downloadProgress; }
        }

        // Null on success.
        public string error
        {
            get { return done ? failure : null; }
        }

        public byte[] bytes
        {
            get { return done ? data : new byte[0]; }
        }

        public string text
        {
            get
            {
                byte[] raw = bytes;
                int start = raw.Length >= 3 && raw[0] == 0xEF && raw[1] == 0xBB && raw[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(raw, start, raw.Length - start);
            }
        }

        // Header names in upper case, plus "STATUS" with the HTTP status line.
        public Dictionary<string, string> responseHeaders
        {
            get { return done ? headersReceived : new Dictionary<string, string>(); }
        }

        // A new texture each time, decoded from the downloaded PNG or JPEG.
        public Texture2D texture
        {
            get
            {
                Texture2D result = new Texture2D(2, 2);
                result.LoadImage(bytes);
                return result;
            }
        }

        // The sound in the downloaded WAV file; null for anything else (the stand-in reads no other format).
        public AudioClip GetAudioClip()
        {
            return AudioClip.FromWav(bytes);
        }

        // Unity's asset bundle format cannot be read by the stand-in.
        public AssetBundle assetBundle
        {
            get { return null; }
        }

        public void Dispose()
        {
            if (!done)
            {
                cancellation.Cancel();
            }
        }

        private async Task Download(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                string localPath = LocalPath(address);
                if (localPath != null)
                {
                    ReadFile(localPath);
                }
                else if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    await Fetch(address, postData, headers);
                }
                else
                {
                    failure = "Unsupported URL: " + address;
                }
            }
            catch (OperationCanceledException)
            {
                failure = "Request aborted";
            }
            catch (Exception ex)
            {
                failure = ex.Message;
            }
            finally
            {
                done = true;
            }
        }

        // The file path for file:// URLs and plain paths, null for anything else.
        private static string LocalPath(string address)
        {
            if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = address.Substring("file://".Length);
                if (path.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring("localhost".Length);
                }
                if (path.Length >= 3 && path[0] == '/' && path[2] == ':')
                {
                    // file:///C:/... on Windows.
                    path = path.Substring(1);
                }
                if (!File.Exists(path))
                {
                    string unescaped = Uri.UnescapeDataString(path);
                    if (File.Exists(unescaped))
                    {
                        path = unescaped;
                    }
                }
                return path;
            }
            if (address.Contains("://"))
            {
                return null;
            }
            return Path.IsPathRooted(address) ? address : null;
        }

        private void ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                failure = "Couldn't open file " + path;
                return;
            }
            data = File.ReadAllBytes(path);
        }

        private async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
        {
            HttpMethod method = postData != null ? HttpMethod.Post : HttpMethod.Get;
            using (HttpRequestMessage request = new HttpRequestMessage(method, address))
            {
                if (postData != null)
                {
                    // Unity's default for a body with no Content-Type header of its own.
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                CancellationToken token = cancellation.Token;
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    Dictionary<string, string> received = new Dictionary<string, string>();
                    string reason = response.ReasonPhrase ?? "";
                    int status = (int)response.StatusCode;
                    received["STATUS"] = string.Format("HTTP/{0}.{1} {2} {3}", response.Version.Major, response.Version.Minor, status, reason).TrimEnd();
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    headersReceived = received;

                    long? total = response.Content.Headers.ContentLength;
                    using (Stream body = await response.Content.ReadAsStreamAsync(token))
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        byte[] chunk = new byte[81920];
                        int read;
                        while ((read = await body.ReadAsync(chunk, 0, chunk.Length, token)) > 0)
                        {
                            buffer.Write(chunk, 0, read);
                            if (total.HasValue && total.Value > 0)
                            {
                                downloadProgress = Math.Min(0.99f, (float)buffer.Length / total.Value);
                            }
                        }
                        data = buffer.ToArray();
                    }
                    if (status >= 400)
                    {
                        failure = (status + " " + reason).TrimEnd();
                    }
                }
            }
        }
    }

    public class WWWForm
    {
        private readonly StringBuilder fields = new StringBuilder();

        public WWWForm()
        {
        }

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0)
            {
                fields.Append('&');
            }
            fields.Append(Uri.EscapeDataString(fieldName ?? ""));
            fields.Append('=');
            fields.Append(Uri.EscapeDataString(value ?? ""));
        }

        // The fields as an application/x-www-form-urlencoded body.
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(fields.ToString()); }
        }
    }

    // No bundle can be loaded by the stand-in; the type is there for the code that names it.
    public class AssetBundle : Object
    {
        public string[] GetAllAssetNames()
        {
            return new string[0];
        }

        public Object LoadAsset(string name, Type type)
        {
            return null;
        }

        public Object[] LoadAllAssets(Type type)
        {
            return new Object[0];
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
