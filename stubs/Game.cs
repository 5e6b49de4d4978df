// Stand-in for the game: gear levels, the build, class and results screens, and the settings window.
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class MycoModAttribute : Attribute
{
    public MycoModAttribute(string name, ModFlags flags)
    {
    }
}

[Flags]
public enum ModFlags
{
    IsClientSide = 1,
}

// Something with a level: a piece of gear or a character.
public interface IUpgradable
{
}

public class GearInfo : IUpgradable
{
}

public class Character : GearInfo
{
}

public class PlayerData
{
    public static readonly Dictionary<GearInfo, GearData> Gear = new Dictionary<GearInfo, GearData>();

    // Null where the player has no data for the gear.
    public static GearData GetGearData(GearInfo info)
    {
        return info != null && Gear.TryGetValue(info, out GearData data) ? data : null;
    }

    public static GearData GetGearData(IUpgradable upgradable)
    {
        return GetGearData(upgradable as GearInfo);
    }

    public class GearData
    {
        public int Level = 1;
        public int LevelXP;
        public int MaxLevel = 10;
        public int NextLevelXPCost => GetLevelXPCost(Level + 1, false);

        // What reaching the level costs; the second argument does not change it here.
        public int GetLevelXPCost(int level, bool flag)
        {
            return level * 500;
        }

        // Levels up at each cost, up to the last level, where no XP is kept.
        public void AddXP(int xp)
        {
            for (LevelXP += xp; Level < MaxLevel && LevelXP >= NextLevelXPCost; Level++)
            {
                LevelXP -= NextLevelXPCost;
            }
            LevelXP = Level < MaxLevel ? LevelXP : 0;
        }
    }
}

namespace Pigeon.Movement
{
    public class Player
    {
        public static Player LocalPlayer;
        public Character Character;
    }
}

// The build screen of a piece of gear; its level text is its first child.
public class GearDetailsWindow : MonoBehaviour
{
    public IUpgradable UpgradablePrefab;
    private TextMeshProUGUI levelText;

    private void Awake()
    {
        levelText = new GameObject("Level").AddComponent<TextMeshProUGUI>();
        levelText.transform.SetParent(transform, false);
    }

    public void UpdateXPBar()
    {
        levelText.text = "LEVEL " + PlayerData.GetGearData(UpgradablePrefab).Level;
    }
}

// The class screen of the local player's character; its level text is its first child.
public class GearSelectionWindow : MonoBehaviour
{
    private TextMeshProUGUI levelText;

    private void Awake()
    {
        levelText = new GameObject("Level").AddComponent<TextMeshProUGUI>();
        levelText.transform.SetParent(transform, false);
    }

    public void UpdateXPBar()
    {
        levelText.text = "LEVEL " + PlayerData.GetGearData(Pigeon.Movement.Player.LocalPlayer.Character).Level;
    }
}

// A row of the mission results: five children, the XP bar at 3 and the level text at 4.
public class GearRewardRow : MonoBehaviour
{
    public GearInfo GearInfo { get; set; }

    // The fractional level that the bar shows.
    public float Fill;

    private void Awake()
    {
        foreach (string child in new[] { "Icon", "Name", "Rewards", "XPBar", "Level" })
        {
            new GameObject(child).transform.SetParent(transform, false);
        }
        transform.GetChild(4).gameObject.AddComponent<TextMeshProUGUI>();
    }
}

public class MissionRewardsWindow
{
    // Adds the XP gained on the mission to the row's gear and returns the coroutine that shows it.
    public IEnumerator ShowXP(GearRewardRow ui, int gained)
    {
        PlayerData.GearData data = PlayerData.GetGearData(ui.GearInfo);
        int prevXP = data.LevelXP;
        int prevLevel = data.Level;
        data.AddXP(gained);
        return ShowXPCoroutine(ui, data.LevelXP, data.Level, prevXP, prevLevel);
    }

    // Fills the bar, eased out, from the fractional level before to the one after, and writes the level reached.
    private IEnumerator ShowXPCoroutine(GearRewardRow ui, int xp, int level, int prevXP, int prevLevel)
    {
        PlayerData.GearData data = PlayerData.GetGearData(ui.GearInfo);
        float time = 0f;
        while (time < 1f)
        {
            time += Time.deltaTime;
            float remaining = 1f - Mathf.Clamp01(time);
            ui.Fill = Mathf.LerpUnclamped(prevLevel + (float)prevXP / data.GetLevelXPCost(prevLevel + 1, false),
                level + (float)xp / data.GetLevelXPCost(level + 1, false), 1f - remaining * remaining * remaining * remaining);
            ui.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = "LEVEL " + (int)ui.Fill;
            yield return null;
        }
    }
}

// The game's settings window: its own tab, and any a mod adds.
public class SettingsWindow
{
    public List<SettingsTab> Tabs { get; } = new List<SettingsTab>();

    public void Open()
    {
        if (Tabs.Count == 0)
        {
            AddTab("GAME");
        }
    }

    public SettingsTab AddTab(string name)
    {
        SettingsTab tab = new SettingsTab { Name = name };
        Tabs.Add(tab);
        return tab;
    }
}

public class SettingsTab
{
    public string Name { get; set; }
    public List<SettingsToggle> Rows { get; } = new List<SettingsToggle>();

    public SettingsToggle AddToggle(string name, string description, bool value, Action<bool> changed)
    {
        SettingsToggle row = new SettingsToggle { Name = name, Description = description, Value = value, changed = changed };
        Rows.Add(row);
        return row;
    }
}

// An on/off row; switching it tells the one who added it.
public class SettingsToggle
{
    internal Action<bool> changed;
    public string Name { get; set; }
    public string Description { get; set; }
    public bool Value { get; set; }

    public void Set(bool value)
    {
        Value = value;
        changed(value);
    }
}
