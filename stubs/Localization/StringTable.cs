// Stand-in for Unity's LocalizedStringTable, StringTable, SharedTableData and their entries: a table is read from <data>/Localization/<locale code>/<table name>.json, {"key": "text", ...}; an entry may instead be {"text": "...", "metadata": {"<IMetadata class name>": {fields}}}.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public class LocalizedStringTable
    {
        private static readonly Dictionary<string, StringTable> loaded = new Dictionary<string, StringTable>();
        private readonly string tableName;

        public LocalizedStringTable(string tableName)
        {
            this.tableName = tableName;
        }

        public StringTable GetTable()
        {
            string file = Path.Combine(Addressables.DataRoot, "Localization", LocalizationSettings.SelectedLocale.Identifier.Code, tableName + ".json");
            if (!loaded.TryGetValue(file, out StringTable table) || table == null)
            {
                table = StringTable.Read(file);
                table.name = tableName;
                loaded[file] = table;
            }
            return table;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class SharedTableData : ScriptableObject
    {
        public class SharedTableEntry
        {
            public string Key { get; internal set; }
            public MetadataCollection Metadata { get; } = new MetadataCollection();
        }

        public List<SharedTableEntry> Entries { get; } = new List<SharedTableEntry>();
    }

    public class LocalizationTable : ScriptableObject
    {
        /// <summary>
        /// Each table makes its own shared data here, while in Unity the tables of one collection,
        /// one per locale, share a single SharedTableData.
        /// </summary>
        public SharedTableData SharedData { get; } = CreateInstance<SharedTableData>();
    }

    public class StringTableEntry
    {
        private readonly string text;

        internal StringTableEntry(SharedTableData.SharedTableEntry sharedEntry, string text)
        {
            SharedEntry = sharedEntry;
            this.text = text;
        }

        public SharedTableData.SharedTableEntry SharedEntry { get; }

        /// <summary>
        /// Returns the stored text unchanged, whereas Unity runs Smart Format on entries marked
        /// smart, filling in arguments and variables.
        /// </summary>
        public string GetLocalizedString()
        {
            return text;
        }
    }

    public class StringTable : LocalizationTable
    {
        private static Dictionary<string, Type> metadataTypes;
        private readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();

        public StringTableEntry GetEntry(string key)
        {
            return key != null && entries.TryGetValue(key, out StringTableEntry entry) ? entry : null;
        }

        internal static StringTable Read(string file)
        {
            StringTable table = CreateInstance<StringTable>();
            if (!File.Exists(file))
            {
                return table;
            }
            foreach (JProperty property in JObject.Parse(File.ReadAllText(file)).Properties())
            {
                SharedTableData.SharedTableEntry shared = new SharedTableData.SharedTableEntry { Key = property.Name };
                string text;
                if (property.Value is JObject detailed)
                {
                    text = (string)detailed["text"];
                    if (detailed["metadata"] is JObject metadata)
                    {
                        foreach (JProperty item in metadata.Properties())
                        {
                            shared.Metadata.items.Add((IMetadata)item.Value.ToObject(MetadataType(item.Name)));
                        }
                    }
                }
                else
                {
                    text = (string)property.Value;
                }
                table.SharedData.Entries.Add(shared);
                table.entries[property.Name] = new StringTableEntry(shared, text);
            }
            return table;
        }

        private static Type MetadataType(string name)
        {
            if (metadataTypes == null || !metadataTypes.ContainsKey(name))
            {
                metadataTypes = new Dictionary<string, Type>();
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type type in types)
                    {
                        if (type != null && typeof(IMetadata).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            metadataTypes[type.Name] = type;
                        }
                    }
                }
            }
            if (!metadataTypes.TryGetValue(name, out Type found))
            {
                throw new InvalidDataException("No IMetadata class named " + name);
            }
            return found;
        }
    }
}
