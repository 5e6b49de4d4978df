using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using MycopunkShared;
using Pigeon.Movement;
using TMPro;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide, so the plug-in is loaded once and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MycopunkXpNumbers.Tests
{
    // The jobs, through the plug-in as the stand-in host loads it.
    public class PluginTests
    {
        /// <summary>
        /// Console output of the one load, checked by the first test.
        /// </summary>
        private static readonly string LoadLog;

        static PluginTests()
        {
            LoadLog = Captured(() => new GameObject("BepInEx_Manager").AddComponent<Plugin>());
        }

        public PluginTests()
        {
            // Earlier tests may have changed these, and the assertions below expect these values.
            Plugin.Enabled.Value = true;
            Plugin.ResultsFontScale.Value = 0.7f;
        }

        [Fact]
        public void LoadsEveryPartWithoutWarnings()
        {
            Assert.Contains("[Info   :Mycopunk XP Numbers] Mycopunk XP Numbers 0.2.1 loaded (enabled=True).", LoadLog);
            Assert.DoesNotContain("Warning", LoadLog);
            Assert.DoesNotContain("Error", LoadLog);
        }

        [Fact]
        public void BuildScreenAppendsNumbersOnceAndNoneAtTheLastLevel()
        {
            // At level 3 with 250 XP the numbers follow the level text at 80%. Filling twice still
            // shows them once. Level 10 is the last level, so it shows no numbers.
            Assert.Equal("LEVEL 3  <size=80%>250 / 2,000 XP</size>", BuildScreen(Gear(3, 250)));
            Assert.Equal("LEVEL 10", BuildScreen(Gear(10, 0)));
        }

        [Fact]
        public void ClassScreenPutsTheCharactersNumbersFirst()
        {
            Player.LocalPlayer = new Player { Character = (Character)Gear(3, 250, new Character()) };
            GearSelectionWindow window = new GameObject("Class").AddComponent<GearSelectionWindow>();
            window.UpdateXPBar();
            // On the class screen the numbers come first, at 70%.
            Assert.Equal("<size=70%>250 / 2,000 XP</size>  LEVEL 3", window.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void ResultsLabelFollowsTheBarToTheNewXP()
        {
            GearRewardRow row = Row(Gear(3, 250));
            // 250 + 1400 = 1650 is where the bar stops. The last text repeats because Frames also
            // reads the label after the coroutine has ended.
            Assert.Equal(new[] { "1,207 / 2,000 XP", "1,562 / 2,000 XP", "1,645 / 2,000 XP", "1,650 / 2,000 XP", "1,650 / 2,000 XP" }, Frames(row, 1400));
            // However many frames run, the label is added under child 3 only once.
            Assert.Equal(1, row.transform.GetChild(3).childCount);
            // 99999 XP from level 9 reaches the last level, so the label ends empty.
            Assert.Equal("", Frames(Row(Gear(9, 4000)), 99999).Last());
        }

        [Fact]
        public void SettingsTurnNumbersOffAndSizeTheResultsLabel()
        {
            GearRewardRow row = Row(Gear(3, 250));
            Frames(row, 100);
            Plugin.Enabled.Value = false;
            Assert.Equal("LEVEL 3", BuildScreen(Gear(3, 250)));
            // With the setting off, every frame leaves the label empty.
            Assert.All(Frames(row, 100), text => Assert.Equal("", text));

            // Kept within 0.3 to 2.
            Plugin.ResultsFontScale.Value = 5f;
            row = Row(Gear(3, 250));
            Frames(row, 0);
            // 5 is held to 2, so the label comes out at 72, twice the stub's default font size of
            // 36.
            Assert.Equal(72f, Label(row).fontSize);
        }

        [Fact]
        public void ModsTabHasOneRowThatSwitchesTheSetting()
        {
            SettingsWindow settings = new SettingsWindow();
            settings.Open();
            // The window is opened twice to show that the row is not duplicated. Single then
            // demands one MODS tab holding one row.
            settings.Open();
            SettingsToggle row = Assert.Single(Assert.Single(settings.Tabs, tab => tab.Name == "MODS").Rows);
            Assert.True(row.Value);
            // The row writes straight through to Plugin.Enabled, so the build screen drops its
            // numbers.
            row.Set(false);
            Assert.False(Plugin.Enabled.Value);
            Assert.Equal("LEVEL 3", BuildScreen(Gear(3, 250)));
        }

        [Fact]
        public void ModsTabRowFollowsTheUiLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                // The finally block restores the caller's culture, so later tests see the usual
                // language.
                CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
                SettingsToggle ja = ModsRow();
                Assert.Equal("レベルバーに経験値を表示", ja.Name);
                Assert.StartsWith("レベルバーの横に", ja.Description);

                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                SettingsToggle en = ModsRow();
                Assert.Equal("XP numbers on level bars", en.Name);
                Assert.StartsWith("Show the XP into the current level", en.Description);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void HotkeyReportWarnsOfTheSameShortcutInAnotherPlugin()
        {
            // The stub's BaseUnityPlugin constructor registers each of these in
            // Chainloader.PluginInfos under its GUID, so a can see b.
            BaseUnityPlugin a = new GameObject("A").AddComponent<HotkeysA>();
            BaseUnityPlugin b = new GameObject("B").AddComponent<HotkeysB>();
            foreach (BaseUnityPlugin plugin in new[] { a, b })
            {
                // Both plug-ins share an unset shortcut, yet only Open is reported below, so a
                // shortcut of None never counts as a clash.
                plugin.Config.Bind("Keys", "Unset", new KeyboardShortcut(KeyCode.None), null);
            }
            a.Config.Bind("Keys", "Open", new KeyboardShortcut(KeyCode.F5, KeyCode.LeftShift), null);
            b.Config.Bind("Keys", "Toggle", new KeyboardShortcut(KeyCode.F5, KeyCode.LeftShift), null);
            // Modifiers are sorted and come before the main key, hence "LeftShift + F5".
            Assert.Equal("[Warning:Hotkeys A] Hotkey Open (LeftShift + F5) is also used by Hotkeys B.", Captured(() => Hotkeys.ReportConflicts(a)).Trim());

            // The stub's Bind replaces b's entry, so with LeftControl the shortcuts differ and
            // nothing is printed.
            b.Config.Bind("Keys", "Toggle", new KeyboardShortcut(KeyCode.F5, KeyCode.LeftControl), null);
            Assert.Equal("", Captured(() => Hotkeys.ReportConflicts(a)));
        }

        [Fact]
        public void XpTextRules()
        {
            // An empty text comes from being at the last level, or from a cost of zero.
            Assert.Equal("", XpText.Progress(10, 2000, 10, 10));
            Assert.Equal("", XpText.Progress(10, 0, 3, 10));
            Assert.Equal("1,250 / 12,000 XP", XpText.Progress(1250, 12000, 3, 10));

            // The cost of 1000 is the lambda at 4, and a quarter of it is 250 XP. At 3.9999, 999.9
            // XP comes back as 999, so it never reaches a full level.
            XpText.AtFractionalLevel(3.25f, n => n * 250, out int level, out int xp, out int cost);
            Assert.Equal((3, 250, 1000), (level, xp, cost));
            XpText.AtFractionalLevel(3.9999f, n => n * 250, out level, out xp, out cost);
            Assert.Equal((3, 999, 1000), (level, xp, cost));
        }

        /// <summary>
        /// Gear stores the saved level and XP in PlayerData.Gear, keyed by the object. A Character
        /// can be passed in for the class screen.
        /// </summary>
        private static GearInfo Gear(int level, int xp, GearInfo gear = null)
        {
            gear = gear ?? new GearInfo();
            PlayerData.Gear[gear] = new PlayerData.GearData { Level = level, LevelXP = xp };
            return gear;
        }

        // Filled twice, so numbers that pile up show.
        private static string BuildScreen(GearInfo gear)
        {
            GearDetailsWindow window = new GameObject("Build").AddComponent<GearDetailsWindow>();
            window.UpgradablePrefab = gear;
            window.UpdateXPBar();
            window.UpdateXPBar();
            return window.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text;
        }

        private static GearRewardRow Row(GearInfo gear)
        {
            GearRewardRow row = new GameObject("Row").AddComponent<GearRewardRow>();
            row.GearInfo = gear;
            return row;
        }

        // Runs the results coroutine to its end, keeping the label's text at each frame.
        private static List<string> Frames(GearRewardRow row, int gained)
        {
            // A fresh window for each run, so no earlier run's state carries over.
            IEnumerator coroutine = new MissionRewardsWindow().ShowXP(row, gained);
            List<string> frames = new List<string>();
            bool running;
            // A do-while loop also keeps the text read after the final MoveNext returns false.
            do
            {
                running = coroutine.MoveNext();
                frames.Add(Label(row).text);
            }
            while (running);
            return frames;
        }

        private static TextMeshProUGUI Label(GearRewardRow row)
        {
            // Find gives null when the label is missing, so GetComponent then throws instead of
            // returning null.
            return row.transform.GetChild(3).Find("XP numbers").GetComponent<TextMeshProUGUI>();
        }

        private static SettingsToggle ModsRow()
        {
            SettingsWindow settings = new SettingsWindow();
            settings.Open();
            return settings.Tabs.Single(tab => tab.Name == "MODS").Rows.Single();
        }

        /// <summary>
        /// The stub loggers print to the console, so Console.Out is swapped for a StringWriter and
        /// put back even if the action throws.
        /// </summary>
        private static string Captured(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }

    /// <summary>
    /// Test plug-ins with only metadata, each with its own settings and GUID.
    /// </summary>
    [BepInPlugin("test.hotkeys.a", "Hotkeys A", "1.0")]
    public class HotkeysA : BaseUnityPlugin
    {
    }

    [BepInPlugin("test.hotkeys.b", "Hotkeys B", "1.0")]
    public class HotkeysB : BaseUnityPlugin
    {
    }
}
