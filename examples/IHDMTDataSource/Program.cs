/*
 * Parses a fixed user script with Compiler.ParseCode and prints the result's Success, Message and
 * its three tag-name lists, then separately builds one TagReal and prints the two fields that
 * ToTagConfig copies into a TagConfig.
 */
using System;
using IHAgentLibrary.IHServer;
using IHDMTDataSource;

namespace Examples.IHDMTDataSource
{
    /// <summary>
    /// Parses a small user script, prints the tags it reads and writes, and turns one tag into the
    /// IH server's TagConfig.
    /// </summary>
    class Program
    {
        /// <summary>
        /// In this verbatim string each doubled quote is a single quote in the script text;
        /// Tank1.Percent is written twice, once with the context timestamp and once with the
        /// current one.
        /// </summary>
        private const string Script = @"
            var level = Api4i.ReadTagReal(""Tank1.Level"");
            var pumpOn = Api4i.ReadTagDigital(""Pump1.Running"");
            Api4i.WriteTagDigitalWithCurrentTimestamp(""Tank1.Alarm"", level > 90.0);
            Api4i.WriteTagRealWithContextTimestamp(""Tank1.Percent"", level / 1.2);
            if (pumpOn) Api4i.WriteTagRealWithCurrentTimestamp(""Tank1.Percent"", 0.0);";

        static void Main(string[] args)
        {
            CodeParseResult result = Compiler.ParseCode(Script);
            Console.WriteLine("Success: " + result.Success + " " + result.Message);
            Console.WriteLine("Reads: " + string.Join(", ", result.ReadTagsNames));
            Console.WriteLine("Digital writes: " + string.Join(", ", result.WriteTagsNamesDigital));
            Console.WriteLine("Real writes: " + string.Join(", ", result.WriteTagsNamesReal));

            // ToTagConfig copies only Name and Type.ToString(), so the 42.5 set here never reaches
            // the TagConfig.
            TagConfig config = new TagReal { Name = "Tank1.Level", Value = 42.5 }.ToTagConfig();
            Console.WriteLine("TagConfig: " + config.Name + " " + config.Type);
        }
    }
}
