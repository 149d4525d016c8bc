/*
 * Lazily created singleton that posts bug reports as a form to a fixed collection page through a
 * Driver coroutine. Each post carries a server id, the report, a force flag, a seconds timestamp
 * and a verify field. Verify is the MD5 of serverId, force, time and the Driver's download key
 * concatenated, with the key written as comma-joined byte values, so the key itself is never sent.
 * LogWriter calls UploadBug for error-level entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Init.Update;


namespace GameLoader
{
    public class LogUploader
    {
        const char LIST_SEPARATOR = ',';
        private static LogUploader s_instance = null;
        public string UploadLogUrl;
        /// <summary>
        /// Setting this to false drops every later report without any log.
        /// </summary>
        public bool NeedUploadLog = true;

        private LogUploader()
        {
            UploadLogUrl = "http://logs.example/head/error.php";
            
        }

        public static LogUploader GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new LogUploader();
            }
            return s_instance;
        }

        

        public void UploadBug(string message)
        {     
            if (!NeedUploadLog)
                return;      
            // Reports raised while Driver.Instance is null are dropped, not queued.
            if (!string.IsNullOrEmpty(UploadLogUrl) && Driver.Instance != null)
            {
                Driver.Instance.StartCoroutine(DoUploadBug(message,  true));
            }
        }

        IEnumerator DoUploadBug(string bug, bool isMustUpload)
        {
            // Waits until the end of the current frame before building and sending the form.
            yield return new WaitForEndOfFrame();
            WWWForm form = new WWWForm();

            string serverId = "0";
            string force = isMustUpload ? "1" : "0";
            string time = GetTimestamp().ToString();
            // Key bytes {1, 20, 3} become "1,20,3".
            string key = PackArray(GetUploadNumber(), LIST_SEPARATOR);
            // With serverId "0", force "1", time "123" and key "1,20,3", the hashed string is
            // "01123" + "1,20,3", that is "011231,20,3".
            string md5 = FileUtils.CreateMD5(StringConcat(serverId, force, time, key)); 


            form.AddField("serverId", serverId);
            form.AddField("bug", bug);
            form.AddField("force", force);
            form.AddField("time", time);
            form.AddField("verify", md5);

            WWW w = new WWW(UploadLogUrl, form);
            yield return w;
            // error is null on success, and the server's reply text is logged instead.
            if (w.error != null)
            {
                Debug.LogError("upload log error:" + w.error);
            }
            else
            {
                Debug.Log("upload log:" + w.text);
            }
            w.Dispose();
        }
        public byte[] GetUploadNumber()
        {
            return Driver.Instance.downloadKey;
        }
        public static ulong GetTimestamp()
        {
            DateTime nowTime = DateTime.Now;
            // The epoch is converted to local time so both ends share a zone; the difference
            // counts seconds since the epoch, and the cast drops the fraction.
            DateTime timeStampBeginTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (ulong)(nowTime - timeStampBeginTime).TotalSeconds;
        }
        /// <summary>
        /// 将数组以指定分割符拼凑成一个字符串
        /// </summary>
        public static string PackArray(byte[] array, char listSeparator = LIST_SEPARATOR)
        {
            List<byte> lst = new List<byte>();
            lst.AddRange(array);
            // An empty array gives an empty string, which also avoids removing a separator that
            // was never added.
            if (lst.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lst.Count; i++)
            {
                // Bytes print as decimal numbers, each followed by the separator.
                sb.AppendFormat("{0}{1}", lst[i], listSeparator);
            }

            // Drops the trailing separator left by the loop.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        public static string StringConcat(params object [] paras)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < paras.Length; i++)
            {
                // Append(object) uses each value's ToString, and null elements add nothing.
                sb.Append(paras[i]);
            }
            return sb.ToString();
        }
    }
}
