// Stand-in for the Unity engine: UnityWebRequest and its download handlers; only local files (file:// URLs or plain paths) are served, at once.
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        /// <summary>UTF-8 (a byte order mark is dropped).</summary>
        public string text => data == null ? null : new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8).ReadToEnd();
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        /// <summary>A blank clip named after the file.</summary>
        public AudioClip audioClip { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : System.IDisposable
    {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler(); }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>Reads the file now, so isDone is true on return; error is set when it can't be read.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (path.Contains("://")) error = "Cannot connect to destination host";
            else if (!File.Exists(path)) error = "Cannot read file: " + path;
            else
            {
                downloadHandler.data = File.ReadAllBytes(path);
                if (downloadHandler is DownloadHandlerAudioClip d)
                    d.audioClip = new AudioClip { name = Path.GetFileNameWithoutExtension(path) };
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip() };
    }
}
