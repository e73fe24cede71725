using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, on a fresh engine, save file and run.
/// </summary>
static class Play
{
    public static void Start(string saveFile = null)
    {
        Engine.Clear();
        PlayerPrefs.FilePath = saveFile ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        ((HashSet<string>)typeof(AchievementHelper).GetField("unlocked", flags).GetValue(null)).Clear();
        typeof(Bicycle).GetField("hitCounter", flags).SetValue(null, 0);
        SceneManager.Loader = SceneBuilder.Build;
        SceneBuilder.Build("Main");
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60); i++)
            Engine.Step(1f / 60f);
    }
}
