// Stand-in for the IH agent library, which is not to be had here: only the TagConfig members that
// IHDMTDataSource fills.
namespace IHAgentLibrary.IHServer
{
    /// <summary>The IH server's configuration of one tag.</summary>
    public class TagConfig
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }
}
