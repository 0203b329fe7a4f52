using IHAgentLibrary.IHServer;
using System;

namespace IHDMTDataSource
{
    /// <summary>A Tag interface.</summary>
    public interface ITag
    {
        /// <summary>An int property.</summary>
        int Id { get; set; }

        /// <summary>A string property.</summary>
        string Name { get; set; }

        /// <summary>A long property.</summary>
        long Offset { get; set; }

        /// <summary>A DateTime property.</summary>
        DateTime Timestamp { get; set; }

        /// <summary>A TagTypes property.</summary>
        TagTypes Type { get; }

        /// <summary>Converts this object to a tag configuration.</summary>
        TagConfig ToTagConfig();
    }

    /// <summary>Values that represent TagTypes.</summary>
    public enum TagTypes
    {
        /// <summary>An enum constant representing the digital option.</summary>
        Digital,

        /// <summary>An enum constant representing the none option.</summary>
        None,

        /// <summary>An enum constant representing the real option.</summary>
        Real,

        /// <summary>An enum constant representing the string option.</summary>
        String
    }
}
