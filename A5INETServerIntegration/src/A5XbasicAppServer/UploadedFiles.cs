/*
 * Collects uploaded files into a dictionary keyed by name, which callers read back by key or by
 * position. UploadedFiles adds entries straight into the internal dictionary of its
 * HttpFileCollection. HttpFileCollection exposes only lookup, key and count members over that same
 * dictionary.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace A5XbasicAppServer
{
    public class UploadedFiles
    {
        /// <summary>
        /// Keys the file by its client file name, so two uploads with the same name make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public void Add(HttpPostedFile PostedFile)
        {
            Add(PostedFile.FileName, PostedFile);
        }

        public void Add(string Key, HttpPostedFile PostedFile)
        {
            m_FileCollection.m_Collection.Add(Key, PostedFile);
        }

        public HttpFileCollection Files
        {
            get { return m_FileCollection; }
        }

        protected HttpFileCollection m_FileCollection = new HttpFileCollection();
    }

    public class HttpFileCollection : System.Collections.Specialized.NameObjectCollectionBase
    {
        internal Dictionary<string, HttpPostedFile> m_Collection = new Dictionary<string, HttpPostedFile>();
        protected bool m_IsReadOnly = true;
        internal HttpFileCollection() { }
        public string[] AllKeys
        {
            get
            {
                string[] Results = new string[Count];
                m_Collection.Keys.CopyTo(Results, 0);
                return Results;
            }
        }

        public int Count { get { return m_Collection.Keys.Count; } }

        public bool IsReadOnly { get { return m_IsReadOnly; } }

        /// <summary>
        /// Copies every key into a new array on each call, so positional access costs O(n) and
        /// follows the dictionary's enumeration order.
        /// </summary>
        public HttpPostedFile this[int I]
        {
            get { return m_Collection[AllKeys[I]]; }
        }

        public HttpPostedFile this[string Key]
        {
            get { return m_Collection[Key]; }
        }
    }
}
