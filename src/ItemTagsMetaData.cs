/*
 * Localization metadata for string table entries that attaches a set of item tags and a note.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;

[Serializable]
[Metadata(AllowedTypes = MetadataType.StringTableEntry)]
[DisplayName("Item Tags")]
public class ItemTagsMetadata : IMetadata
{
    public SocialSimulator.Data.ITEM_TAGS[] Tags;
    public string NoteValue;
}
