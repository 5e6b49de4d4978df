using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace MycopunkShared
{
    // Warns of each hotkey of the plug-in that a setting of another loaded plug-in also uses.
    internal static class Hotkeys
    {
        public static void ReportConflicts(BaseUnityPlugin plugin)
        {
            // A plug-in's own Logger is protected.
            ManualLogSource log = Logger.CreateLogSource(plugin.Info.Metadata.Name);
            foreach (ConfigEntry<KeyboardShortcut> hotkey in Shortcuts(plugin))
            {
                // A shortcut with no key conflicts with nothing.
                if (hotkey.Value.MainKey == KeyCode.None)
                {
                    continue;
                }
                List<string> others = Chainloader.PluginInfos.Values
                    .Where(info => info.Instance != plugin && Shortcuts(info.Instance).Any(other => other.Value.Equals(hotkey.Value)))
                    .Select(info => info.Metadata.Name).ToList();
                if (others.Count > 0)
                {
                    log.LogWarning("Hotkey " + hotkey.Definition.Key + " (" + hotkey.Value + ") is also used by " + string.Join(", ", others) + ".");
                }
            }
        }

        private static IEnumerable<ConfigEntry<KeyboardShortcut>> Shortcuts(BaseUnityPlugin plugin)
        {
            return plugin.Config.Values.OfType<ConfigEntry<KeyboardShortcut>>();
        }
    }
}
