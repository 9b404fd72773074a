/*
 * Localization metadata for string table entries carrying dialog tag values and a note.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;

[Serializable]
[Metadata(AllowedTypes = MetadataType.StringTableEntry)]
[DisplayName("Values")]
public class ValuesMetadata : IMetadata
{
    public DIALOG_TAGS[] Values;
    public string NoteValue;
}
