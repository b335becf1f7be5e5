/*
 * Groups three parameter and three result slots, each a bool paired with a string, as public
 * mutable fields.
 */
using System.Collections.Generic;

namespace VSA
{
    class AnalysisModeParameters
    {
        public KeyValuePair<bool, string> param1;
        public KeyValuePair<bool, string> param2;
        public KeyValuePair<bool, string> param3;
        public KeyValuePair<bool, string> result1;
        public KeyValuePair<bool, string> result2;
        public KeyValuePair<bool, string> result3;

        /// <summary>
        /// Sets nothing, so every field starts as a default pair: false with a null string.
        /// </summary>
        public AnalysisModeParameters()
        {

        }
    }
}
