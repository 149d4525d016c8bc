// Stand-in for Unity's WWWForm (UnityEngine.dll): form fields that a WWW posts url-encoded.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        // The body as application/x-www-form-urlencoded: name=value pairs joined by '&'.
        internal byte[] data
        {
            get
            {
                var body = new StringBuilder();
                foreach (KeyValuePair<string, string> field in m_Fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(WebUtility.UrlEncode(field.Key)).Append('=').Append(WebUtility.UrlEncode(field.Value));
                }
                return Encoding.ASCII.GetBytes(body.ToString());
            }
        }
    }
}
