// Stand-in for Unity's Localization metadata: the IMetadata marker, the [Metadata] attribute and the per-entry MetadataCollection.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata
    {
    }

    [Flags]
    public enum MetadataType
    {
        StringTableEntry = 1 << 6
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MetadataAttribute : Attribute
    {
        public MetadataType AllowedTypes { get; set; }
    }

    public class MetadataCollection
    {
        /// <summary>
        /// Items go in only through this internal list; Unity's collection also has AddMetadata and
        /// RemoveMetadata.
        /// </summary>
        internal readonly List<IMetadata> items = new List<IMetadata>();

        public TObject GetMetadata<TObject>() where TObject : IMetadata
        {
            foreach (IMetadata item in items)
            {
                if (item is TObject found)
                {
                    return found;
                }
            }
            return default(TObject);
        }
    }
}
