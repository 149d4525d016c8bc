/*
 * Loads update-stage data through synchronous HttpWebRequest downloads and through Unity WWW
 * coroutines started on the Driver given to the constructor. Results always come back through
 * callbacks that take the path first. Byte callbacks get the path, the payload and the raw
 * download; text callbacks get the path, the text and an error message; texture callbacks get the
 * path and a texture or null. Config text is first fetched directly and falls back to a WWW load
 * only when that yields empty text. Each opened bundle has its asset handed on and is then
 * released with Unload(false).
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Text;

using System.Collections.Generic;

using UnityEngine;
using GameLoader;


namespace Init.Update
{
    class HttpWrappr
    {
        string url;
        Driver driver=null;
        public static HttpWrappr instance;
        public HttpWrappr(Driver driver)
        {
            this.driver = driver;
        }
        public void LoadWwwData(string filePath, Action<string, byte[], byte[]> callback, bool isBytes)
        {
            driver.StartCoroutine(LoadBytes(filePath, callback, isBytes));
        }
        void LoadWwwText(string filePath, Action<string, string, string> callback)
        {
            driver.StartCoroutine(LoadText(filePath, callback));
        }

        public void LoadWwwTexture2DInLocal(string filePath,Action<string, Texture2D> callback)
        {
            driver.StartCoroutine(LoadTexture2DInLocal(filePath,callback));
        }
        #region 
        public byte[] DownloadGzipData(string url)
        {
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(url);
                // 3000 ms limits on the response and on each read keep a stalled server from
                // blocking the calling thread for long; a null Proxy sends the request directly.
                http.Timeout = 3000;
                http.ReadWriteTimeout = 3000;
                http.Proxy = null;
                response = (HttpWebResponse)http.GetResponse();
                Stream stream = response.GetResponseStream();

                MemoryStream ms = new MemoryStream();
                int bytesRead = 0;
                byte[] buffer = new byte[4096];
                // Copies 4096-byte chunks until Read returns 0 at end of stream, so a body of
                // unknown length is still read in full.
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }
                byte[] bytes = ms.ToArray();
                ms.Close();
                stream.Close();
                response.Close();
                http.Abort();
                return bytes;
            }
            catch (Exception ex)
            {
                // Any failure, timeouts included, is logged and turned into a null return instead
                // of an exception; a response already received is closed, which frees its connection.
                if (response != null) response.Close();
                Debug.LogError("DownloadGzipData Error:url=" + url + ",error=" + ex.Message);
                return null;
            }
        }
        public void LoadConfigContent(string url, Action<string, string, string> callback)
        {
            DownloadGzipString(url, callback);
        }
        #endregion

        void DownloadGzipString(string url, Action<string, string, string> callback)
        {
            try
            {
              
                // A null from DownloadGzipData makes GetString throw, which reaches the catch
                // below and hands the message to the callback. An empty body instead falls through
                // to the WWW text load.
                string result = Encoding.UTF8.GetString(DownloadGzipData(url));

                if (!string.IsNullOrEmpty(result))
                {
                    if (callback != null) callback(url, result, string.Empty);
                }
                else
                {
                    // The callback then fires later, from the coroutine, rather than before this
                    // method returns.
                    LoadWwwText(url, callback);
                }
            }
            catch (Exception ex)
            {
                DriverLogger.Error(string.Format("文件:{0} LoadBytes [Fail],reason:{1}", url, ex.Message), true);
                if (callback != null) callback(url, null, ex.Message);
            }
        }

        IEnumerator LoadBytes(string filePath, Action<string, byte[], byte[]> callback, bool isBytes)
        {
            WWW www = new WWW(filePath);
            yield return www;
            try
            {
                // With isBytes true, or for a download that is not a bundle, both arrays are the
                // raw bytes. For a bundle, the second is the first TextAsset's bytes. If the
                // bundle has no TextAsset, GetTextAsset returns null, the access throws, and the
                // catch unloads the bundle and reports null, null.
                if (!isBytes)
                {
                    if (www.assetBundle)
                    {
                        TextAsset textAsset = GetTextAsset(www.assetBundle);
                        if (callback != null) callback(filePath, textAsset.bytes, www.bytes);
                        // Unload(false) frees the bundle but keeps loaded objects, and the
                        // callback has already consumed the text bytes.
                        www.assetBundle.Unload(false);
                        www = null;
                    }
                    else
                    {
                        if (callback != null) callback(filePath, www.bytes, www.bytes);
                        www = null;
                    }
                }
                else
                {
                    if (callback != null) callback(filePath, www.bytes, www.bytes);
                    www = null;
                }
            }
            catch (Exception ex)
            {
                DriverLogger.Error(string.Format("文件:{0} LoadBytes [Fail],reason:{1}", filePath, ex.Message), true);
                if (www != null && www.assetBundle) www.assetBundle.Unload(false);
                if (callback != null) callback(filePath, null, null);
            }
        }

        TextAsset GetTextAsset(AssetBundle assetBundle)
        {
            // Assets are loaded one by one in the listed order until the first TextAsset, so
            // non-text assets before it are loaded too.
            string[] names = assetBundle.GetAllAssetNames();
            for (int i = 0; i < names.Length; i++)
            {
                UnityEngine.Object obj = assetBundle.LoadAsset(names[i]);
                if (obj is TextAsset)
                {
                    return obj as TextAsset;
                }
            }
            return null;
        }

        IEnumerator LoadText(string filePath, Action<string, string, string> callback)
        {
            WWW www = new WWW(filePath);
            yield return www;
            try
            {
                if (www.assetBundle)
                {
                    // If mainAsset is not a TextAsset, the as-cast gives null and reading .text
                    // throws; the catch unloads the bundle and reports the message.
                    if (callback != null) callback(filePath, (www.assetBundle.mainAsset as UnityEngine.TextAsset).text, string.Empty);
                    www.assetBundle.Unload(false);
                    www = null;
                }
                else
                {

                    if (callback != null) callback(filePath, www.text, string.Empty);
                    www = null;
                }
            }
            catch (Exception ex)
            {
                DriverLogger.Error(string.Format("文件:{0} LoadText [Fail],reason:{1}", filePath, ex.Message), true);
                if (www != null && www.assetBundle) www.assetBundle.Unload(false);
                if (callback != null) callback(filePath, null, ex.Message);
            }
        }

        IEnumerator LoadTexture2DInLocal(string filePath, Action<string, Texture2D> callback)
        {
            byte[] assetBytes = FileUtils.LoadByteFile(filePath);
            if (assetBytes != null)
            {
                AssetBundleCreateRequest abCreateRequest = AssetBundle.LoadFromMemoryAsync(assetBytes);
                yield return abCreateRequest;
                // The request is done once yielded; bytes that are no bundle give no assetBundle.
                if (abCreateRequest.assetBundle != null)
                {
                    if (callback != null) callback(filePath, abCreateRequest.assetBundle.mainAsset as Texture2D);
                    abCreateRequest.assetBundle.Unload(false);
                }
                else
                {
                    if (callback != null) callback(filePath, null);
                }
            }
            else
            {
                filePath = (Application.isEditor ? "file:///" : "file://") + filePath;
                WWW www = new WWW(filePath);
                yield return www;
                try
                {
                    if (www.assetBundle)
                    {
                        // The direct cast throws if mainAsset is not a texture, and the catch then
                        // reports null.
                        if (callback != null) callback(filePath, (Texture2D)www.assetBundle.mainAsset);
                        www.assetBundle.Unload(false);
                        www = null;
                    }
                    else
                    {
                        if (callback != null) callback(filePath, null);
                        www = null;
                    }
                }
                catch (Exception ex)
                {
                    DriverLogger.Error(string.Format("文件:{0} LoadTexture2D [Fail],reason:{1}", filePath, ex.Message), true);
                    if (callback != null) callback(filePath, null);
                }
            }
        }

    }
}
