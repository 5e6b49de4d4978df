/*
 * Keeps per-language display names and descriptions for the mod's settings, keyed first by
 * language code and then by setting key, and passes both tables with a key to
 * MycopunkShared.ModsMenuTag.Label, whose object array the plugin hands to Config.Bind as the
 * setting's tags.
 */
using System.Collections.Generic;

namespace MycopunkXpNumbers
{
    // Names and descriptions of this mod's settings, next to their MODS tab rows.
    internal static class MenuText
    {
        public static object[] Label(string key)
        {
            return MycopunkShared.ModsMenuTag.Label(key, Names, Descriptions);
        }

        private static readonly Dictionary<string, Dictionary<string, string>> Names =
            new Dictionary<string, Dictionary<string, string>>
            {
                ["en"] = new Dictionary<string, string>
                {
                    ["xp.level"] = "XP numbers on level bars",
                },
                ["ja"] = new Dictionary<string, string>
                {
                    ["xp.level"] = "レベルバーに経験値を表示",
                },
            };

        /// <summary>
        /// Only Japanese has a description in this table; the English description lives in the
        /// config entry itself.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Descriptions =
            new Dictionary<string, Dictionary<string, string>>
            {
                ["ja"] = new Dictionary<string, string>
                {
                    ["xp.level"] =
                        "レベルバーの横に現在のレベルで得た経験値と次のレベルまでに必要な経験値を表示します。" +
                        "TAB の画面、ビルド画面、ミッションのリザルト画面に出ます。次にバーが更新されたときから反映されます。",
                },
            };
    }
}
