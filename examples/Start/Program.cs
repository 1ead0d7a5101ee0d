// The start of the game, doing the engine's part: it registers the scenes of the build, loads the
// first one (MenuPrincipal) and runs frames at 60 a second, reading the player's input from standard
// input, one command a line:
//   hold KEY | release KEY | tap KEY       keys: w a s d e space escape uparrow downarrow
//   hover NAME | click NAME                an active object found by name
//   slide NAME VALUE                       set an active Slider's value as dragging does (listeners run)
//   show NAME                              one line for an object, active or not: shown/hidden, its text or value
//   wait FRAMES                            run that many frames (60 = one second)
// Blank lines and lines starting with # are skipped. After each command one line shows the scene,
// the game state, the time scale and, where there is a ship (tag Player), its position, health,
// fuel and stars. It ends at the end of input or when the game quits.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private static GameObject hovered;

    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The save and the settings stay in one folder from run to run, as the game's data folder does.
        EngineHost.Reset(dataPath: System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SpaceGame"));
        Scenes.Register();
        EngineHost.LoadScene("MenuPrincipal");
        Console.WriteLine(Status("start"));

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Run(line);
            Console.WriteLine(Status(line));
        }
    }

    private static void Run(string command)
    {
        string[] parts = command.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "hold": EngineHost.Press(arg); break;
            case "release": EngineHost.Release(arg); break;
            case "tap": EngineHost.Tap(arg); break;
            case "wait": EngineHost.RunFrames(int.TryParse(arg, out int n) ? n : 1); break;
            case "hover":
            case "click":
                var target = UnityEngine.Object.FindObjectsByType<Component>(FindObjectsInactive.Exclude)
                    .Select(c => c.gameObject).FirstOrDefault(g => g.name == arg);
                if (target == null) Console.WriteLine($"no active object named '{arg}'");
                else if (parts[0] == "click") EngineHost.Click(target);
                else
                {
                    // The pointer leaves what it was over before it enters the new object.
                    if (hovered != null && hovered != target) EngineHost.PointerExit(hovered);
                    EngineHost.PointerEnter(target);
                    hovered = target;
                }
                break;
            case "slide":
                // The name may hold spaces ("Slider - master"): the value is the last word.
                int cut = arg.LastIndexOf(' ');
                string name = cut > 0 ? arg.Substring(0, cut) : arg;
                var slider = UnityEngine.Object.FindObjectsByType<Slider>(FindObjectsInactive.Exclude).FirstOrDefault(s => s.name == name);
                if (slider == null) Console.WriteLine($"no active slider named '{name}'");
                else slider.value = float.TryParse(arg.Substring(cut + 1), out float v) ? v : slider.value;
                break;
            case "show":
                var shown = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include)
                    .Select(t => t.gameObject).FirstOrDefault(g => g.name == arg);
                if (shown == null) { Console.WriteLine($"no object named '{arg}'"); break; }
                var text = shown.GetComponent<TMP_Text>();
                var bar = shown.GetComponent<Slider>();
                Console.WriteLine($"{arg}: {(shown.activeInHierarchy ? "shown" : "hidden")}"
                    + (text != null ? $" \"{text.text}\"" : bar != null ? $" value {bar.value:0.##}" : ""));
                break;
            default: Console.WriteLine("unknown command: " + parts[0]); break;
        }
    }

    private static string Status(string command)
    {
        var manager = GameManager.Instance;
        string line = $"> {command} | {SceneManager.GetActiveScene().name} | {(manager != null ? manager.CurrentState.ToString() : "-")} | timeScale {Time.timeScale:0.##}";
        var ship = GameObject.FindWithTag("Player");
        if (ship == null) return line;
        Vector3 p = ship.transform.position;
        var score = ship.GetComponent<PlayerScore>();
        return line + $" | ship ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}) health {ship.GetComponent<PlayerHealth>().CurrentHealth:0.#}"
            + $" fuel {ship.GetComponent<PlayerFuel>().CurrentFuel:0.#} stars {score.CurrentStars} / {score.TotalStars}";
    }
}
