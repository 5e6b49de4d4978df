/*
 * Adds one on/off row to the game's MODS settings tab for each bool setting of the plug-in that
 * carries a ModsMenuTag. Install stores the plug-in and hooks a postfix onto SettingsWindow.Open,
 * so Install must run before any window opens. On each opening the postfix finds or adds the tab,
 * replaces that setting's row with a fresh one, and lets flipping the row write the setting. Any
 * failure becomes a warning under the plug-in's name, and the window still opens.
 */
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace MycopunkShared
{
    // A row on the game's MODS settings tab for each on/off setting of the plug-in that carries a ModsMenuTag.
    internal static class ModsMenu
    {
        private const string TabName = "MODS";
        private static BaseUnityPlugin _plugin;

        public static void Install(Harmony harmony, BaseUnityPlugin plugin)
        {
            _plugin = plugin;
            harmony.Patch(AccessTools.Method(typeof(SettingsWindow), "Open"), postfix: new HarmonyMethod(typeof(ModsMenu), "Open_Postfix"));
        }

        private static void Open_Postfix(SettingsWindow __instance)
        {
            try
            {
                SettingsTab tab = __instance.Tabs.Find(t => t.Name == TabName) ?? __instance.AddTab(TabName);
                // The two-letter code picks the tag's wording, for example "ja" under ja-JP.
                string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                foreach (ConfigEntryBase entry in _plugin.Config.Values)
                {
                    ModsMenuTag tag = entry.Description?.Tags.OfType<ModsMenuTag>().FirstOrDefault();
                    // Settings of other types, and untagged ones, get no row.
                    if (entry is ConfigEntry<bool> setting && tag != null)
                    {
                        // Made anew on each opening, so the row shows the setting's value now.
                        string name = tag.Name(language);
                        // Dropping the old row by name keeps a single row per setting however
                        // often the window is opened.
                        tab.Rows.RemoveAll(row => row.Name == name);
                        // The setting's own description is used when the tag has none for this
                        // language.
                        tab.AddToggle(name, tag.Description(language) ?? entry.Description.Description, setting.Value, on => setting.Value = on);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLogSource(_plugin.Info.Metadata.Name).LogWarning("The MODS tab failed: " + ex);
            }
        }
    }
}
