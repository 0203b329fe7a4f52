/*
 * Tests a parser that scans script text for Api4i tag read and write calls, the tag classes, and
 * the Api4i property of a user script. ParseCode lists tag names once each in first-seen order,
 * split into reads, digital writes and real writes. A tag name given as anything but a string
 * literal makes parsing fail with a message key and empty lists. Context is a proxy used only to
 * make distinct IScriptRunContext instances.
 */
using System.Reflection;
using IHAgentLibrary.IHServer;
using IHDMTDataSource;
using Xunit;

namespace Tests
{
    public class IHDMTDataSourceTests
    {
        [Fact]
        public void ParseCodeListsEachTagReadAndWrittenOnceInFirstSeenOrder()
        {
            // "A" is read through both ReadTagDigital and ReadTagReal yet listed once, and
            // "Out.Real" is written with both timestamp variants yet listed once. Reads nested
            // inside writes still count.
            CodeParseResult result = Compiler.ParseCode(@"
                var b = Api4i.ReadTagReal(""Line/B #1"");
                var a = Api4i.ReadTagDigital(""A"");
                var sum = Api4i.ReadTagReal(""C"") + Api4i.ReadTagReal(""D"");
                Api4i.WriteTagRealWithContextTimestamp(""Out.Real"", b * 2);
                Api4i.WriteTagDigitalWithCurrentTimestamp(""Out.Digital"", a);
                Api4i.WriteTagRealWithCurrentTimestamp(""Out.Real"", Api4i.ReadTagReal(""A""));
                Api4i.WriteTagDigitalWithContextTimestamp(""W1"", a); Api4i.WriteTagDigitalWithContextTimestamp(""W2"", !a);");

            Assert.True(result.Success);
            Assert.Null(result.Message);
            Assert.Equal(new[] { "Line/B #1", "A", "C", "D" }, result.ReadTagsNames);
            Assert.Equal(new[] { "Out.Digital", "W1", "W2" }, result.WriteTagsNamesDigital);
            Assert.Equal(new[] { "Out.Real" }, result.WriteTagsNamesReal);
        }

        [Theory]
        [InlineData("var v = Api4i.ReadTagDigital(name);", "DMT_CODE_VALIDATION_READ_TAG_MUST_USE_STRINGS_ONLY")]
        [InlineData("var v = Api4i.ReadTagReal(prefix + \".Level\");", "DMT_CODE_VALIDATION_READ_TAG_MUST_USE_STRINGS_ONLY")]
        [InlineData("Api4i.WriteTagRealWithCurrentTimestamp(name, 1.0);", "DMT_CODE_VALIDATION_WRITE_TAG_MUST_USE_STRINGS_ONLY")]
        [InlineData("Api4i.WriteTagRealWithCurrentTimestamp(prefix + \".Out\", 1.0);", "DMT_CODE_VALIDATION_WRITE_TAG_MUST_USE_STRINGS_ONLY")]
        public void ParseCodeRejectsATagNameThatIsNotLiteralText(string code, string message)
        {
            // A valid literal read comes first, and ReadTagsNames still ends empty, so a failure
            // keeps none of the tags found before it.
            CodeParseResult result = Compiler.ParseCode("Api4i.ReadTagReal(\"ok\");\n" + code);

            Assert.False(result.Success);
            Assert.Equal(message, result.Message);
            Assert.Empty(result.ReadTagsNames);
        }

        [Fact]
        public void TagsCarryTheirTypeIntoTheTagConfig()
        {
            ITag[] tags = { new TagDigital { Name = "d" }, new TagReal { Name = "r" }, new TagString { Name = "s" } };
            // Each tag class reports its own TagTypes value.
            Assert.Equal(new[] { TagTypes.Digital, TagTypes.Real, TagTypes.String }, System.Array.ConvertAll(tags, tag => tag.Type));

            TagConfig config = tags[1].ToTagConfig();
            Assert.Equal("r", config.Name);
            // The config stores the type as its name text.
            Assert.Equal("Real", config.Type);
        }

        public class Script : UserScript
        {
        }

        public class Context : DispatchProxy
        {
            /// <summary>
            /// Every interface call returns null; the test only compares object identity.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return null;
            }
        }

        [Fact]
        public void Api4iKeepsTheFirstNonNullValue()
        {
            var script = new Script();
            IScriptRunContext first = DispatchProxy.Create<IScriptRunContext, Context>();
            // Assigning null first does not count as a value, and the later non-null assignment is
            // ignored.
            script.Api4i = null;
            script.Api4i = first;
            script.Api4i = DispatchProxy.Create<IScriptRunContext, Context>();
            Assert.Same(first, script.Api4i);
        }
    }
}
