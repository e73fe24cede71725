// The host: builds the scene and runs the game in the engine stand-in. Each line of standard input
// is one step: "<frames> [left] [right] [steer=<mouse x>] [scroll=<y>] [<KeyCode name>...]", run as
// that many frames of 1/60 s with that input held; a status line follows each step.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Holds the text last printed for each HUD object, keyed by the object's name, so PrintHud
    /// writes a line only when a text changes.
    /// </summary>
    static Dictionary<string, string> shown = new Dictionary<string, string>();

    public static void Main()
    {
        // Any later scene load goes through SceneBuilder.Build, which starts a fresh set of scene
        // objects.
        SceneManager.Loader = SceneBuilder.Build;
        // The first scene is built directly; the count line below reads World.instance and needs
        // this build to have run.
        SceneBuilder.Build("Main");
        Console.WriteLine("City built: " + World.instance.Roads.Count + " roads, " + World.instance.Vehicles.Count + " vehicles");

        string line;
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A line whose first word is not an integer is skipped. For example, "30 left
            // steer=0.5 W" runs 30 frames with the left button held, Mouse X at 0.5 and W down.
            if (words.Length == 0 || !int.TryParse(words[0], out int frames))
                continue;
            var keys = new List<KeyCode>();
            bool left = false, right = false;
            float steer = 0, scroll = 0;
            for (int i = 1; i < words.Length; i++)
            {
                if (words[i] == "left") left = true;
                else if (words[i] == "right") right = true;
                else if (words[i].StartsWith("steer=")) steer = float.Parse(words[i].Substring(6), CultureInfo.InvariantCulture);
                else if (words[i].StartsWith("scroll=")) scroll = float.Parse(words[i].Substring(7), CultureInfo.InvariantCulture);
                else keys.Add(Enum.Parse<KeyCode>(words[i]));
            }

            // Buttons, axis and scroll are set on every step, so a step that omits them releases
            // them or resets them to zero.
            Input.SetMouseButton(0, left);
            Input.SetMouseButton(1, right);
            Input.SetAxis("Mouse X", steer);
            Input.mouseScrollDelta = new Vector2(0, scroll);
            foreach (var k in keys) Input.SetKey(k, true);
            // Stops partway through a step if the game quits.
            for (int f = 0; f < frames && !Engine.HasQuit; f++)
            {
                Engine.Step(1f / 60f);
                // Printing after every frame means no HUD change inside a step is missed.
                PrintHud();
            }
            // Keys are held only for this step's frames.
            foreach (var k in keys) Input.SetKey(k, false);

            var bike = Bicycle.instance;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "t={0:F2} bike={1} speed={2:F1} hit={3}",
                GameManager.instance.GameTimer, bike.transform.position, bike.Velocity.magnitude, bike.WasHit ? "yes" : "no"));
        }

        // Quits only if the game has not already quit by itself.
        if (!Engine.HasQuit)
            Application.Quit();
    }

    static void PrintHud()
    {
        var ui = GameUI.instance;
        foreach (var text in new[] { ui.Title, ui.Subtitle, ui.TimeText, ui.MissionDescriptionText, ui.DeliveryGoalsText, ui.CountdownText })
        {
            // A hidden text counts as empty, and line breaks become " / " so each HUD entry stays
            // on one output line.
            var now = text.gameObject.activeInHierarchy ? text.text.Replace("\n", " / ") : "";
            // The first call prints all six texts; later calls print only the ones that changed.
            if (!shown.TryGetValue(text.name, out var before) || before != now)
            {
                shown[text.name] = now;
                Console.WriteLine("HUD " + text.name + ": " + now);
            }
        }
    }
}
