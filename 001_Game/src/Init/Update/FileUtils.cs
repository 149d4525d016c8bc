/*
 * Static file and network helpers for the update code. They write text or bytes to a path after
 * creating its folder, read a whole file as bytes or text (null when the file is missing), fetch a
 * URL body synchronously, and hex-encode MD5 digests. HttpWrappr reads local bundles through
 * LoadByteFile, and LogUploader signs bug reports with CreateMD5.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Net;

namespace Init.Update
{
    class FileUtils
    {
        public FileUtils()
        {
        }

        /// <summary>  
        /// save file  
        /// </summary>  
        public static void WriterFile(string filePath, string content)
        {
            // Backslashes are normalized so LastIndexOf('/') finds the folder: "a\b\c.txt" becomes
            // "a/b/c.txt" with folder "a/b". The path must contain a separator, or Substring gets
            // -1 and throws.
            string curPath = filePath.Replace("\\", "/");
            string path = curPath.Substring(0, curPath.LastIndexOf('/'));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (FileStream fs = File.Create(curPath))
            {
                StreamWriter writer = new StreamWriter(fs);
                writer.WriteLine(content);
                writer.Flush();
            }
        }
        public static void WriterFile(string filePath, byte[] data)
        {
            string curPath = filePath.Replace("\\", "/");
            string path = curPath.Substring(0, curPath.LastIndexOf('/'));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            using (FileStream fs = File.Create(curPath))
            {
                fs.Write(data, 0, data.Length);
                fs.Flush();
            }
        }
        public static byte[] LoadByteFile(string filePath)
        {
            // A missing file yields null rather than an exception, so callers must check.
            return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;         
            
        }
        public static byte[] LoadByteFromHttp(string httpRequest)
        {
            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(httpRequest);
            HttpWebResponse response = (HttpWebResponse)http.GetResponse();
            Stream stream = response.GetResponseStream();

            byte[] data = null;
            using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8))
            {
                // Reads the body to its end, so a reply that declares no length (ContentLength -1,
                // e.g. chunked) is read whole too.
                MemoryStream ms = new MemoryStream();
                reader.BaseStream.CopyTo(ms);
                data = ms.ToArray();
                reader.Close();
            }

            stream.Dispose();
            stream.Close();
            http.Abort();
            response.Close();

            return data;
        }
        public static string LoadTextFile(string filePath)
        {
            return File.Exists(filePath) ? File.ReadAllText(filePath) : null;         
        }

        public static string CreateMD5(byte[] data)
        {
            byte[] result = null;
            using (MD5 md5 = MD5.Create())
            {
                result=md5.ComputeHash(data);
            }
            // The digest is 16 bytes. BitConverter gives "0A-1B-..."; dropping the dashes and
            // lowercasing leaves 32 hex characters.
            return BitConverter.ToString(result).Replace("-", string.Empty).ToLower();
        }
        public static string CreateMD5(string str)
        {
            // UTF-8 bytes make the hash of non-ASCII text the same on every platform.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
            return CreateMD5(data);
        }


    }
}
