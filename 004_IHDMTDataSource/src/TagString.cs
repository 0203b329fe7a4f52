/*
 * Tag over string values whose constructor sets Type to String.
 */
using System.Xml.Serialization;

namespace IHDMTDataSource
{
    public class TagString : Tag<string>
    {
        public TagString()
        {
            this.Type = TagTypes.String;
        }
    }
}
