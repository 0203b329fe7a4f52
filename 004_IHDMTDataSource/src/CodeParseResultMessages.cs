/*
 * Message keys that ParseCode stores in a failed result to name the broken rule.
 */
namespace IHDMTDataSource
{
    public static class CodeParseResultMessages
    {
        public static readonly string ReadTagMustUseStringsOnly= "DMT_CODE_VALIDATION_READ_TAG_MUST_USE_STRINGS_ONLY";
        public static string WriteTagMustUseStringsOnly= "DMT_CODE_VALIDATION_WRITE_TAG_MUST_USE_STRINGS_ONLY";
    }
}
