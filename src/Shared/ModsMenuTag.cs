using System.Collections.Generic;
using Texts = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>;

namespace MycopunkShared
{
    // A setting's name and description on the MODS tab in each language, carried in its ConfigDescription's tags.
    internal class ModsMenuTag
    {
        private readonly string key;
        private readonly Texts names;
        private readonly Texts descriptions;

        private ModsMenuTag(string key, Texts names, Texts descriptions)
        {
            this.key = key;
            this.names = names;
            this.descriptions = descriptions;
        }

        public static object[] Label(string key, Texts names, Texts descriptions)
        {
            return new object[] { new ModsMenuTag(key, names, descriptions) };
        }

        // The English name where the language has none.
        public string Name(string language)
        {
            return Find(names, language) ?? Find(names, "en");
        }

        // Null where the language has no description.
        public string Description(string language)
        {
            return Find(descriptions, language);
        }

        private string Find(Texts table, string language)
        {
            return table.TryGetValue(language, out Dictionary<string, string> texts) && texts.TryGetValue(key, out string text) ? text : null;
        }
    }
}
