/*
 * Tag over bool values whose constructor sets Type to Digital.
 */
using System.Xml.Serialization;

namespace IHDMTDataSource
{
    public class TagDigital : Tag<bool>
    {
        public TagDigital()
        {
            this.Type = TagTypes.Digital;
        }
    }
}
