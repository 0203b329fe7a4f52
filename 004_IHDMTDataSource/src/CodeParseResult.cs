using System.Collections.Generic;

namespace IHDMTDataSource
{
    /// <summary>
    /// What ParseCode found in a user script: the tags it reads and writes, or, when Success is
    /// false, the CodeParseResultMessages key that tells why the script was rejected.
    /// </summary>
    public class CodeParseResult
    {
        public bool Success { get; set; } = true;

        public string Message { get; set; }

        public List<string> ReadTagsNames { get; } = new List<string>();

        public List<string> WriteTagsNamesDigital { get; } = new List<string>();

        public List<string> WriteTagsNamesReal { get; } = new List<string>();
    }
}
