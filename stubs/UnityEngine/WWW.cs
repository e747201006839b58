// Stand-in for Unity's WWW HTTP client: requests go to in-process servers registered with Engine.RegisterServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class WWWRequest { public string url; public string method; public byte[] body; }
    public class WWWResponse { public int status; public string text; }

    // The server answers at once; the request counts as done (isDone) a frame later, and is read only then.
    public class WWW
    {
        readonly int doneFrame;

        public WWW(string url) : this(url, null, null) { }
        /// <summary>
        /// headers is never read, where Unity sends them with the request.
        /// </summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            doneFrame = Time.frameCount + 1;
            var req = new WWWRequest { url = url, method = postData == null ? "GET" : "POST", body = postData };
            var server = Engine.servers.Where(s => url.StartsWith(s.Key, StringComparison.Ordinal)).OrderByDescending(s => s.Key.Length).Select(s => s.Value).FirstOrDefault();
            if (server == null || Application.internetReachability == NetworkReachability.NotReachable) { error = "Cannot resolve destination host"; return; }
            WWWResponse res;
            try { res = server(req); }
            catch (Exception e) { Debug.LogException(e); res = new WWWResponse { status = 500, text = "" }; }
            text = res.text ?? "";
            if (res.status < 200 || res.status > 299)
                error = res.status + " " + (Enum.IsDefined(typeof(HttpStatusCode), res.status) ? Regex.Replace(((HttpStatusCode)res.status).ToString(), "(?<=[a-z])(?=[A-Z])", " ") : "Error");
        }

        public string url { get; private set; }
        public bool isDone { get { return Time.frameCount >= doneFrame; } }
        public string error { get; private set; }
        public string text { get; private set; } = "";
        /// <summary>
        /// The clip is empty and named after the url; Unity decodes the downloaded audio.
        /// </summary>
        public AudioClip audioClip { get { return error == null ? new AudioClip { name = url } : null; } }
    }
}
