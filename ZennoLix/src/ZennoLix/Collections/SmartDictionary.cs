using System;
using System.Collections.Generic;

namespace ZennoLix.Collections
{
    /// <summary>
    /// A dictionary that can be read and written from several threads at once: a player's worker
    /// writes its status while the screens read it.
    /// </summary>
    public class SmartDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue> m_Dictionary = new Dictionary<TKey, TValue>();

        public bool ContainsKey(TKey key)
        {
            lock (m_Dictionary)
            {
                return m_Dictionary.ContainsKey(key);
            }
        }

        /// <summary>
        /// Setting a missing key adds it.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (m_Dictionary)
                {
                    return m_Dictionary[key];
                }
            }
            set
            {
                lock (m_Dictionary)
                {
                    m_Dictionary[key] = value;
                }
            }
        }
    }
}
