using IHAgentLibrary.IHServer;
using System;

namespace IHDMTDataSource
{
    /// <summary>A tag whose value is of type T; each subclass fixes its Type.</summary>
    public abstract class Tag<T> : ITag
    {
        /// <summary>An int property.</summary>
        public int Id { get; set; }

        /// <summary>A string property.</summary>
        public string Name { get; set; }

        /// <summary>A long property.</summary>
        public long Offset { get; set; }

        /// <summary>A DateTime property.</summary>
        public DateTime Timestamp { get; set; }

        /// <summary>A TagTypes property, set by the subclass's constructor.</summary>
        public TagTypes Type { get; protected set; }

        /// <summary>The tag's value.</summary>
        public T Value { get; set; }

        /// <summary>Converts this object to a tag configuration.</summary>
        public TagConfig ToTagConfig()
        {
            return new TagConfig { Name = this.Name, Type = this.Type.ToString() };
        }
    }
}
