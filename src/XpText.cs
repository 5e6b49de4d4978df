using System;
using System.Globalization;

namespace MycopunkXpNumbers
{
    // The text, with no game types in it.
    internal static class XpText
    {
        // Empty at the last level, where no next cost exists. Thousands are grouped.
        public static string Progress(int levelXP, int nextLevelCost, int level, int maxLevel)
        {
            // A zero or negative cost also gives empty text, so no "x / 0 XP" is shown.
            if (level >= maxLevel || nextLevelCost <= 0)
            {
                return "";
            }
            return levelXP.ToString("N0", CultureInfo.InvariantCulture) + " / " + nextLevelCost.ToString("N0", CultureInfo.InvariantCulture) + " XP";
        }

        // The standard ease-out quartic.
        public static float EaseOutQuartic(float t)
        {
            // 1 - (1 - t)^4: t = 0.5 gives 0.9375, so the numbers rise fast and then slow down.
            float remaining = 1f - t;
            return 1f - remaining * remaining * remaining * remaining;
        }

        // A fractional level as the level, the XP towards the next one, and what that one costs. The XP is kept
        // below a positive cost and never negative.
        public static void AtFractionalLevel(float v, Func<int, int> costOf, out int level, out int xp, out int cost)
        {
            level = (int)Math.Floor(v);
            cost = costOf(level + 1);
            // The fraction is scaled to the next level's cost, e.g. v = 3.25 with cost 1,000 gives
            // level 3 and 250 XP.
            xp = (int)Math.Round((v - level) * cost);
            // Rounding can reach the full cost just below the next level; it is capped so a bar
            // never reads e.g. "1,000 / 1,000 XP".
            if (xp >= cost && cost > 0)
            {
                xp = cost - 1;
            }
            if (xp < 0)
            {
                xp = 0;
            }
        }
    }
}
