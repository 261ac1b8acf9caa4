// Stand-in for the Unity engine's web requests: UnityWebRequest Get/Post with WWWForm over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { public string text { get; internal set; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request shares one client that gives up after 10 seconds, and that is reported as
        /// a network error; Unity's requests have no timeout unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string url;
        readonly HttpContent content;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, HttpContent content) { this.url = url; this.content = content; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, null);
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, new FormUrlEncodedContent(form.fields));

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                HttpResponseMessage response = content == null ? await client.GetAsync(url) : await client.PostAsync(url, content);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) { isHttpError = true; error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.InnerException?.Message ?? e.Message;
            }
        }

        public void Dispose() { content?.Dispose(); }
    }
}
