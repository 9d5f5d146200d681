/*
 * Plain data shapes serialized into the JSON debug file: per-function address range, display lines
 * and memory use, assert records, and a top-level container that also holds variable and code
 * labels keyed by address.
 */
using System.Collections.Generic;

namespace VICEPDBMakeFunctions
{
    class FunctionData
    {
        public int StartAddr { get; set; }
        public int EndAddr { get; set; }

        /// <summary>
        /// One entry per distinct address in the function, in listing order, pairing the address
        /// with its display lines.
        /// </summary>
        public List<KeyValuePair<int, List<string>>> AddrsToCodeList { get; set; }
        public List<int> ReadFrom { get; set; }
        public List<int> WriteTo { get; set; }

        /// <summary>
        /// Addresses both read and written; Program moves them here out of ReadFrom and WriteTo.
        /// </summary>
        public List<int> ReadWrite { get; set; }

        public Dictionary<string, string> LocalToFullCodeLabels { get; set; }
    }

    class AssertData
    {
        public int Num { get; set; }
        public int Address { get; set; }
        public string Label { get; set; }
        public string Condition { get; set; }
        public string Msg { get; set; }
    }

    class JsonPDB
    {
        public List<FunctionData> funcData;
        public Dictionary<int, string> VariableLabels;
        public Dictionary<int, string> CodeLabels;
        public List<AssertData> AssertInfo;
    }
}
