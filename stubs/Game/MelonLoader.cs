// Stand-in for MelonLoader: the mod base class and attributes the loader reads, the console logger, and
// preferences kept as TOML in UserData/MelonPreferences.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnApplicationQuit() { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name) { Developer = developer; Name = name; }
        public string Developer { get; }
        public string Name { get; }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Prints the bare message, whereas MelonLoader's logger adds a timestamp and the mod's
        /// name.
        /// </summary>
        public static void Msg(string message) => Console.WriteLine(message);
        public static void Warning(string message) => Console.WriteLine("[WARNING] " + message);
    }

    public static class MelonPreferences
    {
        public static readonly string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");
        internal static TomlDocument Document = TomlDocument.CreateEmpty();

        // Reads the values saved before, then makes the category.
        public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
        {
            Document = File.Exists(FilePath) ? new TomlParser().Parse(File.ReadAllText(FilePath)) : TomlDocument.CreateEmpty();
            return new MelonPreferences_Category(identifier);
        }
    }

    public class MelonPreferences_Category
    {
        private readonly List<Action<TomlTable>> _writers = new();
        private readonly TomlTable _saved;
        public string Identifier { get; }

        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
            _saved = MelonPreferences.Document.ContainsKey(identifier) ? MelonPreferences.Document.GetSubTable(identifier) : new TomlTable();
        }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName, string description)
        {
            // displayName and description are dropped here, so the saved file holds only values;
            // MelonLoader writes each entry's description into the file as a comment.
            var entry = new MelonPreferences_Entry<T> { Value = defaultValue };
            if (_saved.ContainsKey(identifier))
            {
                try { entry.Value = TomletMain.To<T>(_saved.GetValue(identifier)); }
                catch (Exception) { MelonLogger.Warning($"Saved {Identifier}.{identifier} is unreadable; default kept."); }
            }
            _writers.Add(table => table.Put(identifier, entry.Value));
            return entry;
        }

        public void SaveToFile(bool printMessage = true)
        {
            var table = new TomlTable { ForceNoInline = true };
            foreach (var write in _writers) write(table);
            MelonPreferences.Document.Entries[Identifier] = table;
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath)!);
            File.WriteAllText(MelonPreferences.FilePath, MelonPreferences.Document.SerializedValue);
            if (printMessage) MelonLogger.Msg("Saved " + MelonPreferences.FilePath);
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value { get; set; } = default!;
    }
}
