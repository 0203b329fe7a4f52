/*
 * Tag over double values whose constructor sets Type to Real.
 */
namespace IHDMTDataSource
{
    public class TagReal : Tag<double>
    {
        public TagReal()
        {
            this.Type = TagTypes.Real;
        }
    }
}
