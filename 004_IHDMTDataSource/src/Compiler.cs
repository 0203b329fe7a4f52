/*
 * Checks script source text with regular expressions and collects the tag names it reads and
 * writes. ParseCode first rejects any ReadTag or WriteTag call whose tag argument is not a string
 * literal, and stores a key from CodeParseResultMessages. Only code that passes both checks is
 * scanned for distinct read names and for write names split into Digital and Real.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace IHDMTDataSource
{
    public static class Compiler
    {
        public static CodeParseResult ParseCode(string code)
        {
            var result = new CodeParseResult();

            // Any ReadTagDigital or ReadTagReal call whose argument is not one string literal is
            // rejected, so a variable or expression as the tag name fails here.
            if (Regex.IsMatch(code, @".*\.ReadTag(Digital|Real)\((?!""[^""]*""\)).*", RegexOptions.Multiline))
            {
                // The read check runs first, so code that breaks both rules reports only the read
                // message.
                result.Success = false;
                result.Message = CodeParseResultMessages.ReadTagMustUseStringsOnly;
            }
            else if (Regex.IsMatch(code, @".*\.WriteTag(Digital|Real)With(Context|Current)Timestamp\((?!""[^""]*"",).+,\s*.+\).*", RegexOptions.Multiline))
            {
                // Reached only when reads pass: a write call whose first argument is not a literal
                // followed by a comma lands here.
                result.Success = false;
                result.Message = CodeParseResultMessages.WriteTagMustUseStringsOnly;
            }
            else
            {
                // Parse Read tags names
                var results = Regex.Matches(code, @"\.ReadTag(Digital|Real)\(""([0-9a-zA-Z-_.\\\/\s#$@]+)""\)", RegexOptions.Multiline);
                foreach (Match m in results)
                {
                    var variableName = m.Groups[2].Value;
                    // The Contains check keeps each name once, in order of first appearance.
                    if (!result.ReadTagsNames.Contains(variableName)) result.ReadTagsNames.Add(variableName);
                }

                // Parse Write tags names
                results = Regex.Matches(code, @"\.WriteTag(Digital|Real)With(Context|Current)Timestamp\(""([0-9a-zA-Z-_.\\\/\s#$@]+)"",\s*.+?\)", RegexOptions.Multiline);
                foreach (Match m in results)
                {
                    // For x.WriteTagRealWithCurrentTimestamp("T1", 3.5), group 1 is Real and group
                    // 3 is T1, so T1 goes to WriteTagsNamesReal.
                    var type = m.Groups[1].Value;
                    var variableName = m.Groups[3].Value;
                    if (type == "Digital")
                    {
                        if (!result.WriteTagsNamesDigital.Contains(variableName)) result.WriteTagsNamesDigital.Add(variableName);
                    }
                    else
                    {
                        if (!result.WriteTagsNamesReal.Contains(variableName)) result.WriteTagsNamesReal.Add(variableName);
                    }
                }
            }

            return result;
        }
    }
}
