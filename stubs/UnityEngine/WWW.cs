// Stand-in for the Unity engine's WWW: real HTTP through HttpClient. When GAME_SERVER_URL is set
// (for example http://127.0.0.1:8090), every URL is sent there, keeping its path.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's WWW, Dispose here does nothing rather than abort the request, each request
    /// times out after ten seconds, and a failed connection leaves text empty with error set to the
    /// exception message.
    /// </summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }
    }

    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task task;

        public string text { get; private set; }
        public string error { get; private set; }

        /// <summary>A GET without a form, a POST of the form's fields with one.</summary>
        public WWW(string url, WWWForm form = null)
        {
            task = Fetch(Redirect(url), form);
        }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        internal static string Redirect(string url)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server)) return url;
            var uri = new Uri(url);
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        private async Task Fetch(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null
                    ? await client.GetAsync(url)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
                text = string.Empty;
            }
        }

        public void Dispose()
        {
        }
    }
}
