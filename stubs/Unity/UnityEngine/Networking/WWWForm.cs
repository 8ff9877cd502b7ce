// Stand-in for the Unity engine API (UnityEngine.WWWForm); not Unity's code.
// Without binary fields the body is url-encoded (application/x-www-form-urlencoded); with one it is multipart/form-data.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<byte[]> m_Data = new List<byte[]>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly byte[] m_Boundary = UnityWebRequest.GenerateBoundary();
        /// <summary>
        /// Nothing in this stub sets this flag, since it has no AddBinaryData, so headers and data
        /// always take the url-encoded branch, unlike Unity, where adding binary data switches the
        /// form to multipart/form-data.
        /// </summary>
        bool m_ContainsFiles;

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_FileNames.Add(null);
            m_Data.Add(e.GetBytes(value ?? ""));
            m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = m_ContainsFiles
                    ? "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(m_Boundary) + "\""
                    : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                if (m_ContainsFiles)
                {
                    var sections = new List<IMultipartFormSection>();
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        if (m_FileNames[i] != null && m_Types[i] != null && !m_Types[i].StartsWith("text/plain"))
                            sections.Add(new MultipartFormFileSection(m_Names[i], m_Data[i], m_FileNames[i], m_Types[i]));
                        else
                            sections.Add(new MultipartFormDataSection(m_Names[i], m_Data[i], m_Types[i]));
                    }
                    return UnityWebRequest.SerializeFormSections(sections, m_Boundary);
                }
                var sb = new StringBuilder();
                for (int i = 0; i < m_Names.Count; i++)
                {
                    if (i > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(m_Names[i])).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(m_Data[i])));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
