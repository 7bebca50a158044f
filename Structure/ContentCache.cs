/*
 * Caches byte arrays keyed by a checksum string and, when Limit is positive, keeps their total
 * length within it by evicting least recently used entries. m_Contents holds the data and
 * m_DeletionOrder the usage order, oldest first. Add and GetItem move a key to the end, and
 * RemoveLeastUsedItem evicts from the front through Remove, which keeps CurrentSize in step.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable]
    public class ContentCache
    {
        [Serializable]
        private class FileContentItem
        {
            /// <summary>
            /// Length of the stored array in bytes, the unit in which Limit and CurrentSize are
            /// counted.
            /// </summary>
            public long ContentSize
            {
                get { return Content.LongLength; }
            }
            public byte[] Content
            {
                get
                {
                    return m_Content;
                }
                set
                {
                    m_Content = value;
                }
            }
            public DateTime Added
            {
                get
                {
                    return m_Added;
                }
                set
                {
                    m_Added = value;
                }
            }
            public DateTime LastAccess
            {
                get
                {
                    return m_LastAccess;
                }
                set
                {
                    m_LastAccess = value;
                }
            }

            private byte[] m_Content;
            private DateTime m_Added = DateTime.UtcNow;
            private DateTime m_LastAccess = DateTime.UtcNow;
        }

        /// <summary>
        /// A value of zero or less, including the initial -1, means no limit. Lowering it below
        /// CurrentSize evicts at once: with A (40 bytes) and B (50 bytes) in usage order B then A,
        /// setting 60 removes B and leaves 40 bytes.
        /// </summary>
        public long Limit
        {
            get { return m_Limit; }
            set
            {
                m_Limit = value;
                if (m_Limit > 0 && m_Limit < CurrentSize)
                {
                    while (CurrentSize > Limit)
                    {
                        RemoveLeastUsedItem();
                    }
                }
            }
        }
        /// <summary>
        /// Sum of ContentSize over stored items; changed only by Add, Remove and Clear.
        /// </summary>
        public long CurrentSize { get; private set; }

        public void Clear()
        {
            m_Contents.Clear();
            m_DeletionOrder.Clear();
            CurrentSize = 0;
        }

        /// <summary>
        /// Rejects content larger than a positive Limit and returns false. Otherwise it evicts from
        /// the front until the new content fits: with Limit 100, order X (30), Y (50) and a new Z
        /// (40), 80 + 40 exceeds 100, so X goes and 90 bytes remain.
        /// </summary>
        public bool Add(string checkSum, byte[] content)
        {
            FileContentItem item = new FileContentItem();
            item.Content = content;
            if (Limit > 0 && item.ContentSize > Limit)
                return false;
            if (Limit > 0 && CurrentSize + item.ContentSize > Limit)
            {
                while (CurrentSize + item.ContentSize > Limit)
                {
                    RemoveLeastUsedItem();
                }
            }
            // An existing key keeps its old content and size and only its place in the usage order
            // is refreshed, although eviction above may already have run for the new content's
            // size.
            if (!m_Contents.ContainsKey(checkSum))
            {
                m_Contents.Add(checkSum, item);
                CurrentSize += item.ContentSize;
            }

            // The key is moved to the end, marking it most recently used.
            if (m_DeletionOrder.Contains(checkSum))
            {
                m_DeletionOrder.Remove(checkSum);
            }
            m_DeletionOrder.Add(checkSum);
            return true;
        }
        /// <summary>
        /// Takes the key at the front of the usage order; an empty order, or a null or empty key
        /// there, removes nothing.
        /// </summary>
        private void RemoveLeastUsedItem()
        {
            String itemToRemove = null;
            if (m_DeletionOrder.Count > 0)
            {
                itemToRemove = m_DeletionOrder[0];
                m_DeletionOrder.RemoveAt(0);
            }

            if (!String.IsNullOrEmpty(itemToRemove))
            {
                Remove(itemToRemove);
            }
        }

        public void Remove(string key)
        {
            if (m_Contents.ContainsKey(key))
            {
                CurrentSize -= m_Contents[key].ContentSize;
                m_Contents.Remove(key);
            }
            if (m_DeletionOrder.Contains(key))
            {
                m_DeletionOrder.Remove(key);
            }
        }

        /// <summary>
        /// Marks the key most recently used before reading it; a key absent from m_Contents throws
        /// KeyNotFoundException at the dictionary indexer, so callers check ContainsKey first.
        /// </summary>
        public Byte[] GetItem(string checkSum)
        {
            if (m_Contents.ContainsKey(checkSum))
            {
                m_Contents[checkSum].LastAccess = DateTime.UtcNow;
            }
            //update deletion order
            if (m_DeletionOrder.Contains(checkSum))
            {
                m_DeletionOrder.Remove(checkSum);
            }
            m_DeletionOrder.Add(checkSum);

            return m_Contents[checkSum].Content;
        }

        public bool ContainsKey(string key)
        {
            return m_Contents.ContainsKey(key);
        }

        //this is where we keep our cached file contents
        private readonly Dictionary<string, FileContentItem> m_Contents = new Dictionary<string, FileContentItem>();
        /// <summary>
        /// Usage order with the oldest key at index 0; Contains and Remove scan the list, so each
        /// update takes time proportional to the number of cached keys.
        /// </summary>
        private readonly List<String> m_DeletionOrder = new List<string>();

        private Int64 m_Limit = -1;
    }
}
