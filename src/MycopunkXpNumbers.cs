/*
 * A client-side BepInEx plugin that shows how much XP the current level holds and what the next
 * level costs next to the game's level bars. Awake binds two settings and then installs each
 * feature through Try, so one failing install leaves the others running. XpBars postfixes the
 * UpdateXPBar methods of two windows and edits their level text. XpResults postfixes each step of
 * the mission results coroutine, reading its state to follow the bar's fill into a cloned label.
 * Every postfix reads Enabled on each call, and XpText builds the shown string.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using MycopunkShared;
using Pigeon.Movement;
using TMPro;
using UnityEngine;

namespace MycopunkXpNumbers
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("renbelia.mycopunk.macaroncore", BepInDependency.DependencyFlags.HardDependency)]
    [MycoMod(null, ModFlags.IsClientSide)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string Guid = "solnerio.mycopunk.xpnumbers";
        public const string Name = "Mycopunk XP Numbers";
        public const string Version = "0.2.1";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Read only when a results label is first cloned, so a change applies to labels created
        /// afterwards, not to existing ones.
        /// </summary>
        internal static ConfigEntry<float> ResultsFontScale;

        private void Awake()
        {
            // Must be set before any Try call, because Try and every install log through it.
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true,
                new ConfigDescription(
                    "Show the XP into the current level and the XP the next level costs next to the level bars (the class screen after TAB, " +
                    "the build screen of weapons, gear and classes, and the mission results). Shown from the next time a bar is filled.",
                    null, MenuText.Label("xp.level")));
            // Defaults to 0.7 of the level text's font size, limited to the range 0.3 to 2.
            ResultsFontScale = Config.Bind("Results", "FontScale", 0.7f,
                new ConfigDescription(
                    "Size of the numbers under the bars of the mission results, relative to the level text.",
                    new AcceptableValueRange<float>(0.3f, 2f)));

            Harmony harmony = new Harmony(Guid);
            Try("XP numbers", () => XpBars.Install(harmony));
            Try("XP numbers on the mission results", () => XpResults.Install(harmony));
            Try("MODS tab", () => ModsMenu.Install(harmony, this));
            Try("hotkey report", () => Hotkeys.ReportConflicts(this));

            Log.LogInfo(Name + " " + Version + " loaded (enabled=" + Enabled.Value + ").");
        }

        /// <summary>
        /// Runs one install step and turns any exception into an error log, so Awake always reaches
        /// its final log line.
        /// </summary>
        private static void Try(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.LogError("Could not set up " + what + "; it is off: " + ex);
            }
        }
    }

    // Numbers next to the level texts of the build screen and the class screen, written after the game fills their XP bars.
    internal static class XpBars
    {
        public static void Install(Harmony harmony)
        {
            // AccessTools.Method gives null when the method is absent, so each window is patched
            // or skipped independently with a warning.
            MethodInfo details = AccessTools.Method(typeof(GearDetailsWindow), "UpdateXPBar");
            if (details != null)
            {
                harmony.Patch(details, postfix: new HarmonyMethod(typeof(XpBars), "Details_Postfix"));
            }
            else
            {
                Plugin.Log.LogWarning("GearDetailsWindow.UpdateXPBar not found; no XP numbers on the build screen.");
            }

            MethodInfo selection = AccessTools.Method(typeof(GearSelectionWindow), "UpdateXPBar");
            if (selection != null)
            {
                harmony.Patch(selection, postfix: new HarmonyMethod(typeof(XpBars), "Selection_Postfix"));
                // Returns only to skip the warning below.
                return;
            }
            Plugin.Log.LogWarning("GearSelectionWindow.UpdateXPBar not found; no XP numbers on the class screen.");
        }

        // The build screen: the reading is appended to the level text, a little smaller.
        private static void Details_Postfix(GearDetailsWindow __instance)
        {
            try
            {
                if (!Plugin.Enabled.Value)
                {
                    return;
                }

                IUpgradable upgradable = __instance.UpgradablePrefab;
                TextMeshProUGUI text = DetailsText(__instance);
                // A missing prefab or gear data gives an empty string, and the text is then left
                // untouched.
                string progress = upgradable != null ? Progress(PlayerData.GetGearData(upgradable)) : "";
                if (text != null && progress.Length > 0)
                {
                    // With gear data at 1,234 of 5,000 XP, the level text gains two spaces and
                    // "1,234 / 5,000 XP" at 80% size.
                    text.text = text.text + "  <size=80%>" + progress + "</size>";
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("XP numbers on the build screen failed: " + ex);
            }
        }

        // The class screen: the reading of the local player's character is put in front of the level text.
        private static void Selection_Postfix(GearSelectionWindow __instance)
        {
            try
            {
                if (!Plugin.Enabled.Value)
                {
                    return;
                }

                // With no local player or character yet, the progress string stays empty and
                // nothing changes.
                Player player = Player.LocalPlayer;
                Character character = player != null ? player.Character : null;
                TextMeshProUGUI text = SelectionText(__instance);
                string progress = character != null ? Progress(PlayerData.GetGearData((IUpgradable)character)) : "";
                if (text != null && progress.Length > 0)
                {
                    text.text = "<size=70%>" + progress + "</size>  " + text.text;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("XP numbers on the class screen failed: " + ex);
            }
        }

        private static string Progress(PlayerData.GearData data)
        {
            // Null data, the maximum level or a non-positive cost all give an empty string.
            return data != null ? XpText.Progress(data.LevelXP, data.NextLevelXPCost, data.Level, data.MaxLevel) : "";
        }

        /// <summary>
        /// Field accessors for the private levelText field of each window, built once when the
        /// class is first used rather than on every bar update.
        /// </summary>
        private static readonly AccessTools.FieldRef<GearDetailsWindow, TextMeshProUGUI> DetailsText =
            AccessTools.FieldRefAccess<GearDetailsWindow, TextMeshProUGUI>("levelText");
        private static readonly AccessTools.FieldRef<GearSelectionWindow, TextMeshProUGUI> SelectionText =
            AccessTools.FieldRefAccess<GearSelectionWindow, TextMeshProUGUI>("levelText");
    }

    // The numbers under the mission results' bars, following each bar while the results coroutine fills it.
    internal static class XpResults
    {
        /// <summary>
        /// Coroutine state fields and the cost delegate, all resolved in Install; the postfix is
        /// patched only when every one was found, so it uses them without null checks.
        /// </summary>
        private static FieldInfo _ui;
        private static FieldInfo _xp;
        private static FieldInfo _level;
        private static FieldInfo _prevXP;
        private static FieldInfo _prevLevel;
        private static FieldInfo _time;
        private static Func<PlayerData.GearData, int, bool, int> _cost;
        /// <summary>
        /// Makes the row layout get logged once per session, for the first label created.
        /// </summary>
        private static bool _loggedLayout;

        public static void Install(Harmony harmony)
        {
            MethodInfo target = AccessTools.Method(typeof(MissionRewardsWindow), "ShowXPCoroutine");
            // The coroutine's MoveNext is patched so the postfix runs after every step of the
            // animation, not just once.
            MethodInfo moveNext = target != null ? AccessTools.EnumeratorMoveNext(target) : null;
            if (moveNext == null)
            {
                Plugin.Log.LogWarning("MissionRewardsWindow.ShowXPCoroutine not found; no XP numbers on the mission results.");
                return;
            }

            // The coroutine's fields and the cost method, resolved once rather than on every frame of every row.
            Type state = moveNext.DeclaringType;
            _ui = AccessTools.Field(state, "ui");
            _xp = AccessTools.Field(state, "xp");
            _level = AccessTools.Field(state, "level");
            _prevXP = AccessTools.Field(state, "prevXP");
            _prevLevel = AccessTools.Field(state, "prevLevel");
            _time = AccessTools.Field(state, "<time>5__2");
            MethodInfo cost = AccessTools.Method(typeof(PlayerData.GearData), "GetLevelXPCost", new Type[] { typeof(int), typeof(bool) });
            // If any piece is missing nothing is patched, leaving the results screen unchanged.
            if (_ui == null || _xp == null || _level == null || _prevXP == null || _prevLevel == null || _time == null || cost == null)
            {
                Plugin.Log.LogWarning("ShowXPCoroutine is not as expected; no XP numbers on the mission results.");
                return;
            }
            // A direct delegate avoids a reflection Invoke for each cost lookup on each frame.
            _cost = AccessTools.MethodDelegate<Func<PlayerData.GearData, int, bool, int>>(cost);

            harmony.Patch(moveNext, postfix: new HarmonyMethod(typeof(XpResults), "MoveNext_Postfix"));
        }

        private static void MoveNext_Postfix(object __instance)
        {
            try
            {
                Component ui = _ui.GetValue(__instance) as Component;
                // Label reads children 3 and 4 of the row, so a row with fewer than five children
                // is skipped.
                if (ui == null || !ui.gameObject.activeInHierarchy || ui.transform.childCount < 5)
                {
                    return;
                }

                TextMeshProUGUI label = Label(ui.transform);
                if (label == null)
                {
                    return;
                }

                // Checked after the label is found so that switching the setting off blanks labels
                // already made.
                if (!Plugin.Enabled.Value)
                {
                    label.text = "";
                    return;
                }

                GearInfo gearInfo = AccessTools.Property(ui.GetType(), "GearInfo")?.GetValue(ui) as GearInfo;
                PlayerData.GearData data = gearInfo != null ? PlayerData.GetGearData(gearInfo) : null;
                if (data == null)
                {
                    label.text = "";
                    return;
                }

                int prevLevel = Convert.ToInt32(_prevLevel.GetValue(__instance));
                int level = Convert.ToInt32(_level.GetValue(__instance));
                float prevXP = Convert.ToSingle(_prevXP.GetValue(__instance));
                float xp = Convert.ToSingle(_xp.GetValue(__instance));
                // Clamped to 0..1 before easing, so the shown value stops at the bar's end.
                float elapsed = Mathf.Clamp01(Convert.ToSingle(_time.GetValue(__instance)));

                // The bar runs from the fractional level before the mission to the one after it; the number is read
                // off the same point along the way.
                Func<int, int> cost = n => _cost(data, n, false);
                // Example: prevLevel 4, prevXP 300, cost of level 5 is 1000 gives 4.3; level 5, xp
                // 200, cost of level 6 is 2000 gives 5.1.
                float from = prevLevel + prevXP / cost(prevLevel + 1);
                float to = level + xp / cost(level + 1);
                // Continuing the example, at elapsed 0.5 the ease is 1 - 0.5^4 = 0.9375, so the
                // point is 4.3 + 0.8 × 0.9375 = 5.05, read as level 5 with 100 of 2000 XP.
                XpText.AtFractionalLevel(Mathf.LerpUnclamped(from, to, XpText.EaseOutQuartic(elapsed)), cost, out int shownLevel, out int shownXP, out int shownCost);
                // Empty once the shown level reaches the gear's maximum level.
                label.text = XpText.Progress(shownXP, shownCost, shownLevel, data.MaxLevel);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("XP numbers on the mission results failed: " + ex);
            }
        }

        /// <summary>
        /// The clone is found again by this name, so each bar gets one label however many frames
        /// run.
        /// </summary>
        private const string LabelName = "XP numbers";

        // A clone of the level text under the bar, scaled by the setting, right-aligned and empty until it gets a number.
        private static TextMeshProUGUI Label(Transform row)
        {
            RectTransform bar = row.GetChild(3) as RectTransform;
            if (bar == null)
            {
                return null;
            }

            // Reuse the clone made on an earlier frame instead of stacking new ones.
            Transform existing = bar.Find(LabelName);
            if (existing != null)
            {
                return existing.GetComponent<TextMeshProUGUI>();
            }

            TextMeshProUGUI level = row.GetChild(4).GetComponent<TextMeshProUGUI>();
            if (level == null)
            {
                return null;
            }

            if (!_loggedLayout)
            {
                _loggedLayout = true;
                Plugin.Log.LogInfo("results row " + row.name + ": bar " + bar.name + " " + bar.rect.size +
                    ", level text " + level.name + " size " + level.fontSize + ", align " + level.alignment);
            }

            // Cloning the level text keeps its font and style; parenting to the bar with
            // worldPositionStays false makes the layout below relative to the bar.
            GameObject label = UnityEngine.Object.Instantiate(level.gameObject, bar, false);
            label.name = LabelName;
            // Removes any children copied along with the level text, leaving only the text
            // component itself.
            for (int child = label.transform.childCount - 1; child >= 0; child--)
            {
                UnityEngine.Object.Destroy(label.transform.GetChild(child).gameObject);
            }

            TextMeshProUGUI text = label.GetComponent<TextMeshProUGUI>();
            text.raycastTarget = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.alignment = TextAlignmentOptions.TopRight;
            text.fontSize = level.fontSize * Plugin.ResultsFontScale.Value;
            text.text = "";

            RectTransform rect = (RectTransform)label.transform;
            // Anchored at the bar's bottom-right corner with a top-right pivot, so the
            // right-aligned text hangs just under the bar's right end.
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 0f);
            rect.pivot = new Vector2(1f, 1f);
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
            // Width 400 and height 1.4 × font size; a 36-point level text at scale 0.7 gives 25.2
            // points and a height of 35.28.
            rect.sizeDelta = new Vector2(400f, text.fontSize * 1.4f);
            // Moved 4 units down to leave a gap below the bar.
            rect.anchoredPosition = new Vector2(0f, -4f);
            return text;
        }
    }
}
