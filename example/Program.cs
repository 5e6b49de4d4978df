// The start: plays the host. It loads the plug-in as BepInEx does, fills the game's screens for each item
// name:level:xp:gained and opens the settings window.
using System;
using System.Collections;
using MycopunkXpNumbers;
using Pigeon.Movement;
using TMPro;
using UnityEngine;

// The plug-in is added first, so its Awake has run before any screen below is built.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// Each argument is name:level:xp:gained, for example x:3:250:1400, which gives level 3 with 250 XP
// and then 1400 XP gained. Fewer than four parts, or a part that is not a number, throws.
for (int item = 0; item < args.Length; item++)
{
    string[] parts = args[item].Split(':');
    // Only the first argument is the class character, so only it also fills the class screen.
    GearInfo gear = item == 0 ? new Character() : new GearInfo();
    PlayerData.Gear[gear] = new PlayerData.GearData { Level = int.Parse(parts[1]), LevelXP = int.Parse(parts[2]) };
    if (item == 0)
    {
        // The class window reads the local player's character, so it is set before that window is
        // filled.
        Player.LocalPlayer = new Player { Character = (Character)gear };
        GearSelectionWindow selection = new GameObject("Class").AddComponent<GearSelectionWindow>();
        selection.UpdateXPBar();
        Console.WriteLine(parts[0] + " class screen: " + Text(selection, 0).text);
    }
    GearDetailsWindow details = new GameObject("Build").AddComponent<GearDetailsWindow>();
    details.UpgradablePrefab = gear;
    details.UpdateXPBar();
    Console.WriteLine(parts[0] + " build screen: " + Text(details, 0).text);

    GearRewardRow row = new GameObject(parts[0]).AddComponent<GearRewardRow>();
    row.GearInfo = gear;
    // Each MoveNext plays one frame of the results coroutine. The label is looked up again every
    // frame with ?., because it may not exist yet.
    IEnumerator results = new MissionRewardsWindow().ShowXP(row, int.Parse(parts[3]));
    TextMeshProUGUI label = null;
    while (results.MoveNext())
    {
        label = row.transform.GetChild(3).Find("XP numbers")?.GetComponent<TextMeshProUGUI>();
        Console.WriteLine(parts[0] + " results: " + Text(row, 4).text + " | " + label?.text);
    }
    Console.WriteLine(parts[0] + " results label size: " + label?.fontSize + " (level text " + Text(row, 4).fontSize + ")");
}

// Opening the window lists every tab, including MODS, with each row's current state.
SettingsWindow settings = new SettingsWindow();
settings.Open();
foreach (SettingsTab tab in settings.Tabs)
{
    Console.WriteLine("Settings tab " + tab.Name);
    foreach (SettingsToggle row in tab.Rows)
    {
        Console.WriteLine("  [" + (row.Value ? "on" : "off") + "] " + row.Name + ": " + row.Description);
    }
}

// Reads the text component on the window's child at that index. An index past the last child
// throws.
static TextMeshProUGUI Text(Component window, int child)
{
    return window.transform.GetChild(child).GetComponent<TextMeshProUGUI>();
}
