using System;
using System.Collections.Generic;
using System.Text;

namespace WelsaRex
{
    /// <summary>
    /// Container for maintaining a cache of logical names and values.  This is a very simple version of a sorted collection.
    /// The intent is to capture information about entities such as UserIDs or other information generated during application
    /// runs that could be useful for logging, diagnostic or expensive-to-recompute purposes.
    /// </summary>
    public class NameCache
    {
        /// <summary>
        /// A prefix constant for connection names; nothing in this class reads it.
        /// </summary>
        public const string NamedConnectionPrefix = "::NAME::";

        // Control properties
        protected Dictionary<string, string> m_Cache  = new Dictionary<string, string>();
        public CallResult                 CallResult       
        {
            get {return m_CallResult;}
            protected set {m_CallResult = value;}
        }
        protected CallResult m_CallResult  = new CallResult();

        // Lifecycle
        public NameCache()
        {
            
        }

        /// <summary>
        /// Parses text in the form Names returns; any syntax or duplicate error is left in
        /// CallResult, not thrown.
        /// </summary>
        public NameCache(string Values)
        {
            Names = Values;
        }

        // Accessors
        public void Clear()
        {
            m_Cache.Clear();
        }

        protected void ClearErrors()
        {
            CallResult = new CallResult();
        }


        /// <summary>
        /// Load and return the name/value pairs from this cache as a string.
        /// Each line holds a name and a value delimited by a tab.
        /// </summary>
        public string Names
        {
            get
            {
                var TextForReturn = new StringBuilder();
                // Dictionary order is not guaranteed, so the line order of the output may not
                // match insertion order.
                foreach (string CurrentKey in m_Cache.Keys)
                {
                    TextForReturn.Append(string.Format("{0}\t{1}", CurrentKey, m_Cache[CurrentKey])).Append("\r\n");
                }
                var Result = TextForReturn.ToString();
                // Drops the last CRLF so that a round trip through the setter does not add a line;
                // an empty cache returns an empty string.
                if (Result.EndsWith("\r\n"))
                {
                    Result = Result.Substring(0, TextForReturn.Length - 2);
                }
                return Result;
            }
            set
            {
                // The setter replaces the whole cache, not merges into it.
                Clear();
                AddItems(value);
            }
        }

        /// <summary>
        /// Parses CRLF-separated "name TAB value" lines into the cache; a bad or duplicate line is
        /// skipped and the rest still load.
        /// </summary>
        public CallResult AddItems(string Values)
        {
            ClearErrors();

            // A TAB delimits name and value, a CRLF separates pairs
            String[] LineDelimiters = { "\r\n"};  
            String[] FieldDelimiters = { "\t"};
            // Empty lines are removed, so blank lines do not count toward LineNumber in error
            // messages; a null Values throws.
            string[] AllItems = Values.Split(LineDelimiters, StringSplitOptions.RemoveEmptyEntries);
            int LineNumber = 0;
            foreach (string NewItem in AllItems)
            {
                string CurrentValue = String.Empty;
                LineNumber += 1;
                // Empty parts are removed, so a line with an empty name or value, or a second tab,
                // fails the two-part check.
                string[] TwoParts = NewItem.Split(FieldDelimiters, StringSplitOptions.RemoveEmptyEntries);
                if (TwoParts.Length != 2)
                {
                    // Only the last error is kept, since each failing line replaces CallResult.
                    CallResult = new CallResult(new Exception("Syntax error on line " + LineNumber + ".\r\nContent is: " + NewItem));
                    continue;
                }

                // An existing key is left unchanged; duplicates are reported, not overwritten,
                // unlike Set.
                if (!m_Cache.TryGetValue(TwoParts[0], out CurrentValue))
                {
                    m_Cache.Add(TwoParts[0], TwoParts[1]);
                }
                else
                {
                    CallResult = new CallResult(new Exception("Duplicate key already exists in cache for line " + LineNumber + ".\r\nContent is: " + NewItem));
                }
            }
            return CallResult;
        }

        /// <summary>
        /// Find the item given the Key and return the value (or null if not found)
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool Find (string Key, out string Value)   
        {
            ClearErrors();
            Value = ""; 

            // On a miss TryGetValue sets Value to null, which overrides the empty string assigned
            // above.
            if (!m_Cache.TryGetValue(Key, out Value))
            {
                CallResult = 
                    new CallResult(new Exception ("Item " + Key + " not found in name cache."));
            }
            return CallResult.Success;
        }

        /// <summary>
        /// Sets a value - simple wrapper for self-documentation/consistency.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool Set(string Key, string Value)
        {
            ClearErrors();
            // The indexer adds or overwrites, so Set never fails for an existing key.
            m_Cache[Key] = Value;
            return CallResult.Success;
        }
    }
}
