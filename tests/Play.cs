using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, as a new run with its own save file, and plays it.
/// </summary>
static class Play
{
    public static StringWriter Log;

    public static void Start(string saveFile = null)
    {
        Engine.Clear();
        PlayerPrefs.FilePath = saveFile ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        ((HashSet<string>)typeof(AchievementHelper).GetField("unlocked", flags).GetValue(null)).Clear();
        typeof(Bicycle).GetField("hitCounter", flags).SetValue(null, 0);
        Log = new StringWriter();
        System.Console.SetOut(Log);
        SceneManager.Loader = SceneBuilder.Build;
        SceneBuilder.Build("Main");
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60); i++)
            Engine.Step(1f / 60f);
    }

    public static void MoveBike(Vector3 position)
    {
        Bicycle.instance.transform.position = position;
        Bicycle.instance.Velocity = Vector3.zero;
    }

    public static int Count(string line)
    {
        return Log.ToString().Split('\n').Count(l => l.Trim() == line);
    }

    /// <summary>
    /// Every component of that type on a collider in the scene.
    /// </summary>
    public static List<T> All<T>()
    {
        return Physics.BoxCastAll(new Vector3(600, 500, 450), new Vector3(5000, 1, 5000), Vector3.down)
            .Select(h => h.collider.GetComponent<T>()).Where(c => c != null).Distinct().ToList();
    }

    public static MissionPoint Mission(string name)
    {
        return GameManager.instance.MissionPoints.Concat(GameManager.instance.UnlockAtEndPoints).First(m => m.Name == name);
    }

    /// <summary>
    /// Stands in the mission's circle, waits out the countdown and rides to every target.
    /// </summary>
    public static void CompleteRace(MissionPoint mission)
    {
        MoveBike(mission.transform.position);
        Run(5.2f);
        foreach (var target in GameManager.instance.ActiveTargetPoints.ToList())
        {
            MoveBike(target.transform.position);
            Run(1f / 60f);
        }
    }
}
