using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlocks each achievement once per run and announces it in the log; no achievement platform is
/// reached.
/// </summary>
public static class AchievementHelper
{
    static HashSet<string> unlocked = new HashSet<string>();

    public static void UnlockAchievement(string id)
    {
        if (unlocked.Add(id))
            Debug.Log("Achievement unlocked: " + id);
    }
}
