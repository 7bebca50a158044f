/*
 * Keeps arbitrary objects in memory under string keys, with an optional size limit and eviction
 * chosen by CacheStrategy (LRU, LFU, FIFO or Random). Three collections share the state: a
 * dictionary from key to entry, a list ordered by last add or read for LRU, and a list in
 * insertion order for FIFO and random picks. Add, GetItem and Remove each update all three so they
 * keep the same key set, and RemoveLeastUsedItem relies on that when it picks a key from one
 * collection and removes it through Remove. Integer overloads map to the same keys via ToString,
 * so 5 and "5" address one entry.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Structure
{
    public class ObjectCache
    {
        public DBA.CacheStrategy CacheStrategy
        {
            // Methoden und Eigenschaften
            get { return m_CacheStrategy; }
            set { m_CacheStrategy = value; }
        }

        /// <summary>
        /// Zero or negative means unlimited; the field starts at -1.
        /// </summary>
        public long Limit
        {
            get { return m_Limit; }
            set
            {
                m_Limit = value;
                // Lowering the limit below the current count evicts by the current strategy until
                // the count fits; for example Limit 2 with 5 entries removes three items. Setting
                // zero or a negative value leaves entries untouched.
                if (m_Limit > 0 && m_Limit < m_Contents.Count)
                {
                    // Eine Verringerung des Limits muss hier berücksichtigt werden ...
                    while (m_Contents.Count > Limit)
                    {
                        RemoveLeastUsedItem();
                    }
                }
            }
        }

        public int ItemCount
        {
            get { return m_Contents.Count; }
        }

        #region Vereinigung von Hash-Tabelle und Array

        /// <summary>
        /// Entry wrapper holding the cached object with its timestamps and read count; both
        /// timestamps start at creation time in UTC and AccessCount at zero.
        /// </summary>
        [Serializable]
        private class CacheObjectItem
        {
            public string Key;
            private object _mContent;
            public object Content
            {
                get { return _mContent; }
                set { _mContent = value; }
            }
            private DateTime _mAdded = DateTime.UtcNow;
            public DateTime Added
            {
                get { return _mAdded; }
                set { _mAdded = value; }
            }
            private DateTime _mLastAccess = DateTime.UtcNow;
            public DateTime LastAccess
            {
                get { return _mLastAccess; }
                set { _mLastAccess = value; }
            }
            /// <summary>
            /// Incremented on each GetItem and used by LFU eviction to find the least-read entry.
            /// </summary>
            private long _mAccessCount;
            public long AccessCount
            {
                get { return _mAccessCount; }
                set { _mAccessCount = value; }
            }
        }

        #endregion

        /// <summary>
        /// Key to entry map; the two lists below hold the same keys in other orders.
        /// </summary>
        private readonly Dictionary<string, CacheObjectItem> m_Contents = new Dictionary<string, CacheObjectItem>();
        /// <summary>
        /// Keys ordered from least to most recently added or read; LRU evicts index 0.
        /// </summary>
        private readonly List<string>
            m_DeletionOrder = new List<string>();
        /// <summary>
        /// Keys in insertion order, unchanged by reads; FIFO evicts index 0 and Random picks any
        /// index.
        /// </summary>
        private readonly List<string> m_Keys = new List<string>();

        public void Clear()
        {
            // Cache leeren, ohne den Inhalt der Objekte im Cache zu entsorgen!
            m_Contents.Clear();
            m_DeletionOrder.Clear();
            m_Keys.Clear();
        }

        /// <summary>
        /// Returns false and leaves the cache unchanged when the key already exists. With a
        /// positive limit and a full cache, one entry is evicted first; for example Limit 3 with 3
        /// entries evicts one and ends with 3 again. If the count is already above the limit,
        /// nothing is added and false is returned.
        /// </summary>
        public bool Add(string key, object content)
        {
            // Prüfung ========================================================
            // Enthält der Cache bereits das Objekt - dann wird giftig zurückgekeht
            if (m_Contents.ContainsKey(key))
            {
                return false;
            }
            CacheObjectItem cachedObject = new CacheObjectItem();
            cachedObject.Content = content;
            cachedObject.Key = key;
            if (Limit > 0 && m_Contents.Count > Limit)
            {
                return false;
            }
            // Vor dem Neueinfügen muss noch ein Platz für die Contents freigeräumt werden ...
            if (Limit > 0 && m_Contents.Count + 1 > Limit)
            {
                RemoveLeastUsedItem();
            }
            //---------------------------------------------------------------
            // Daten hinzufügen ==============================================
            // Zunächst die Hash
            m_Contents.Add(key, cachedObject);
            // dann die Einfüge-Reihenfolge
            if (m_DeletionOrder.Contains(key))
            {
                m_DeletionOrder.Remove(key);
            }
            // The new key goes to the end, making it the most recent entry for LRU.
            m_DeletionOrder.Add(key);
            // final die Orientierung
            m_Keys.Add(key);
            return true;
        }
        public bool Add(int ikey, object content)
        {
            string key = ikey.ToString();
            return Add(key, content);
        }

        /// <summary>
        /// Removes one entry per call for the strategies handled here, always through Remove so all
        /// three collections stay in step; on an empty cache LRU, LFU and FIFO remove nothing.
        /// </summary>
        private void RemoveLeastUsedItem()
        {
            // Wenn die Strategie LRU ist, dann wird der Key aus DeletionOrder entfernt - dieser
            // Object-Pointer wird im Anschluss aus der Hash-Table entnommen ...
            if (m_CacheStrategy == DBA.CacheStrategy.LRU)
            {
                // ersten Eintrag entsorgen
                string lastUsedKey = null;
                if (m_DeletionOrder.Count > 0)
                {
                    lastUsedKey = m_DeletionOrder[0];
                }
                if (!string.IsNullOrEmpty(lastUsedKey))
                {
                    Remove(lastUsedKey);
                }
            }

            // LFU ist hier ein ziemliches Geldfressen, da zunächst durch die Keys iteriert werden muss, bis der Content 
            // mit den wenigsten
            if (m_CacheStrategy == DBA.CacheStrategy.LFU)
            {
                // den am wenigsten benutzten entsorgen ...
                string lastUsedKey = null;
                long accessCount = Int64.MaxValue;
                // Linear scan over all entries; ties keep the first key met in dictionary order,
                // and starting from Int64.MaxValue lets any entry be taken.
                foreach (string key in m_Contents.Keys)
                {
                    if (m_Contents[key].AccessCount < accessCount)
                    {
                        lastUsedKey = key;
                        accessCount = m_Contents[key].AccessCount;
                    }
                }
                if (!string.IsNullOrEmpty(lastUsedKey))
                {
                    Remove(lastUsedKey);
                }
            }

            if (m_CacheStrategy == DBA.CacheStrategy.FIFO && m_Keys.Count > 0)
            {
                m_DeletionOrder.Remove(m_Keys[0]);
                Remove(m_Keys[0]);
            }

            // Seeded from the current millisecond, so two calls within the same millisecond and
            // with the same count pick the same index.
            if (m_CacheStrategy == DBA.CacheStrategy.Random)
            {
                Random r = new Random(DateTime.Now.Millisecond);
                Remove(m_Keys[r.Next(m_Keys.Count)]);
            }
        }

        public void Remove(string key)
        {
            // Gründlich entfernen ...
            if (m_Contents.ContainsKey(key))
            {
                m_Contents.Remove(key);
            }
            if (m_DeletionOrder.Contains(key))
            {
                m_DeletionOrder.Remove(key);
            }
            if (m_Keys.Contains(key))
            {
                m_Keys.Remove(key);
            }
        }
        public void Remove(int ikey)
        {
            string key = ikey.ToString();
            Remove(key);
        }

        /// <summary>
        /// Marks the entry as read: stamps LastAccess, moves the key to the end of the LRU order
        /// and increments AccessCount. A key not in the cache makes the dictionary indexer throw
        /// KeyNotFoundException, so callers check ContainsKey first.
        /// </summary>
        public object GetItem(string key)
        {
            // hole das Objekt und aktualisiere seine Zeiten ...
            if (m_Contents.ContainsKey(key))
            {
                m_Contents[key].LastAccess = DateTime.UtcNow;
            }
            // aktualisiere auch die Deletion Order !
            if (m_DeletionOrder.Contains(key))
            {
                m_DeletionOrder.Remove(key);
            }
            m_DeletionOrder.Add(key);
            m_Contents[key].AccessCount++;
            return m_Contents[key].Content;
        }
        public object GetItem(int ikey)
        {
            // hole das Objekt und aktualisiere seine Zeiten ...
            string key = ikey.ToString();
            return GetItem(key);
        }

        public bool ContainsKey(string key)
        {
            return m_Contents.ContainsKey(key);
        }
        public bool ContainsKey(int ikey)
        {
            string key = ikey.ToString();
            return m_Contents.ContainsKey(key);
        }
        #region Globale Cache Einstellungen

        /// <summary>
        /// LRU applies until CacheStrategy is set.
        /// </summary>
        private DBA.CacheStrategy m_CacheStrategy = DBA.CacheStrategy.LRU;
        private long m_Limit = -1;

        #endregion
    }
}
