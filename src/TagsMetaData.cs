/*
 * Localization metadata for string table entries carrying free-form string tags and a note.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;

[Serializable]
[Metadata(AllowedTypes = MetadataType.StringTableEntry)]
[DisplayName("Tags")]
public class TagsMetadata : IMetadata
{
    public string[] Tags;
    public string NoteValue;
}
