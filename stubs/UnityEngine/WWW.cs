// Stand-in for the Unity engine: WWW/WWWForm doing real HTTP (HttpClient, honouring http_proxy) and file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class WWW : IDisposable, IPendingYield
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = true });
        readonly Task task;

        /// Posts the form as application/x-www-form-urlencoded.
        public WWW(string url, WWWForm form)
        {
            task = Load(async () => await Read(await client.PostAsync(url, new FormUrlEncodedContent(form.fields))));
        }

        /// <summary>
        /// The version argument is dropped and nothing is cached, unlike Unity's
        /// LoadFromCacheOrDownload.
        /// </summary>
        WWW(string url)
        {
            task = Load(async () =>
            {
                Uri uri = new Uri(url);
                if (uri.IsFile) File.OpenRead(uri.LocalPath).Dispose();
                else await Read(await client.GetAsync(uri));
            });
        }

        /// A file:// URL only has to be readable (its content isn't used); http is downloaded.
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        Task Load(Func<Task> load) => Task.Run(async () =>
        {
            try { await load(); }
            catch (Exception e) { error = e.Message; }
        });

        async Task Read(HttpResponseMessage response)
        {
            text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
        }

        public string text { get; private set; } = "";
        public string error { get; private set; }
        bool IPendingYield.isDone => task.IsCompleted;
        public void Dispose() { }
    }
}
