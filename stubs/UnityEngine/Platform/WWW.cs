// Stand-in for Unity's legacy WWW (UnityEngine.dll): downloads a file:// or http(s):// URL on a
// background thread (POST with a WWWForm), and is done when the download ends; a coroutine that
// yields it waits until then. No asset bundle is recognised here, so assetBundle is always null.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IEngineAwaitable, IDisposable
    {
        private readonly string m_Url;
        private readonly byte[] m_PostData;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;
        private volatile bool m_IsDone;

        public WWW(string url)
            : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            m_Url = url;
            m_PostData = form != null ? form.data : null;
            ThreadPool.QueueUserWorkItem(state => Download());
        }

        bool IEngineAwaitable.IsDone
        {
            get { return m_IsDone; }
        }

        // Null on success; otherwise why the download failed (for HTTP, e.g. "404 Not Found").
        public string error
        {
            get { return m_Error; }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string text
        {
            get { return TextAsset.Utf8Text(m_Bytes); }
        }

        public AssetBundle assetBundle
        {
            get { return null; }
        }

        // Unity frees the request's native side here; the stand-in holds nothing to free.
        public void Dispose()
        {
        }

        private void Download()
        {
            try
            {
                var uri = new Uri(m_Url);
                if (uri.IsFile)
                {
                    m_Bytes = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    DownloadHttp(uri);
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            m_IsDone = true;
        }

        private void DownloadHttp(Uri uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            if (m_PostData != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = m_PostData.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(m_PostData, 0, m_PostData.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // A non-2xx status: the body is still read, and the status is the error.
                response = (HttpWebResponse)e.Response;
                m_Error = (int)response.StatusCode + " " + response.StatusDescription;
            }
            using (response)
            using (Stream stream = response.GetResponseStream())
            using (var content = new MemoryStream())
            {
                stream.CopyTo(content);
                m_Bytes = content.ToArray();
            }
        }
    }
}
