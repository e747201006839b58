// Stand-in for Unity's WWW HTTP client: requests go to in-process servers registered with Engine.RegisterServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class WWWRequest { public string url; public string method; public byte[] body; public Dictionary<string, string> headers; }
    public class WWWResponse { public int status; public string text; }

    // The server answers at once; the answer shows (isDone) a frame later.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int doneFrame;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            doneFrame = Time.frameCount + 1;
            var req = new WWWRequest { url = url, method = postData == null ? "GET" : "POST", body = postData, headers = headers ?? new Dictionary<string, string>() };
            var server = Engine.servers.Where(s => url.StartsWith(s.Key, StringComparison.Ordinal)).OrderByDescending(s => s.Key.Length).Select(s => s.Value).FirstOrDefault();
            if (server == null || Application.internetReachability == NetworkReachability.NotReachable) { m_Error = "Cannot resolve destination host"; return; }
            WWWResponse res;
            try { res = server(req); }
            catch (Exception e) { Debug.LogException(e); res = new WWWResponse { status = 500, text = "" }; }
            m_Bytes = Encoding.UTF8.GetBytes(res.text ?? "");
            if (res.status < 200 || res.status > 299)
                m_Error = res.status + " " + (Enum.IsDefined(typeof(HttpStatusCode), res.status) ? Regex.Replace(((HttpStatusCode)res.status).ToString(), "(?<=[a-z])(?=[A-Z])", " ") : "Error");
        }

        public string url { get; private set; }
        public bool isDone { get { return Time.frameCount >= doneFrame; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return isDone ? m_Error : null; } }
        public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
        public AudioClip audioClip { get { return isDone && m_Error == null ? new AudioClip { name = url } : null; } }
        public void Dispose() { }
    }
}
