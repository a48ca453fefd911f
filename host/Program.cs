// The console host: plays the Unity engine's part for the scripts in src/. It builds the scenes
// (Scenes.cs), runs the frames at a fixed step, takes typed commands and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public static class Game
{
    /// <summary>
    /// Length of every frame in seconds; each frame run through Frames adds exactly this to time,
    /// and the wait command turns seconds into a frame count by dividing by it.
    /// </summary>
    public const float Step = 1f / 30f;
    /// <summary>
    /// Host clock shown at the top of each screen; it is the sum of all steps run since Start, and
    /// Reset puts it back to zero.
    /// </summary>
    public static float time;

    /// <summary>
    /// Prints the first screen, then one screen per command until a script calls Application.Quit
    /// (which sets Engine.quit) or input ends; blank and comment lines print nothing, and the exit
    /// code is 0 in every case.
    /// </summary>
    public static int Main(string[] args)
    {
        Start(args);
        Console.WriteLine(Screen());
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            string screen = Run(line);
            if (screen != null) Console.WriteLine(screen);
        }
        return 0;
    }

    /// <summary>Starts the program afresh: [--seed N] [--quality N] [--scene NAME] [--data DIR].</summary>
    public static void Start(params string[] args)
    {
        // Must come first, so that a second Start in the same process begins from the starting
        // statics, including the engine's object lists and registered scenes.
        Reset();
        // With the invariant culture, float.Parse accepts "0.5" and printed numbers use a dot,
        // whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string scene = "MainMenu";
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "turn-rpg");
        // Without --seed every run gets a different seed from the tick count, so results repeat
        // only when a seed is given.
        UnityEngine.Random.seed = Environment.TickCount;
        QualitySettings.SetQualityLevel(3);
        // Options are read in pairs, and a trailing option with no value is skipped by the i + 1
        // test: "--seed 5 --scene" sets the seed to 5 and leaves the scene as MainMenu.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            // A value that is not a number throws FormatException here, and Start does not catch
            // it.
            if (args[i] == "--seed") UnityEngine.Random.seed = int.Parse(args[i + 1]);
            else if (args[i] == "--quality") QualitySettings.SetQualityLevel(int.Parse(args[i + 1]));
            else if (args[i] == "--scene") scene = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
            else throw new ArgumentException("unknown option " + args[i]);
        }
        // The folder is created before its full path is stored, so scripts get an absolute path
        // that already exists.
        Directory.CreateDirectory(data);
        Application.persistentDataPath = Path.GetFullPath(data);
        // The chosen scene name matters here: any name but MainMenu makes the first level build
        // add a random player spawn.
        Scenes.Register(scene);
        Application.LoadLevel(scene);
        // Application.LoadLevel only queues the scene, and the engine builds it at the end of the
        // first step; the second step then runs the new scene's Start and first Update before the
        // first screen is printed.
        Frames(2);
    }

    /// <summary>
    /// Snapshot of every settable static field, taken once on the first Reset; reading the fields
    /// runs their static initialisers, so the snapshot holds starting values.
    /// </summary>
    static Dictionary<FieldInfo, object> initial;

    /// <summary>Puts every static of the program back to its starting value, as a new process has it.</summary>
    static void Reset()
    {
        if (initial == null)
        {
            initial = new Dictionary<FieldInfo, object>();
            // Open generic types are skipped because their fields cannot be read without type
            // arguments, and compiler-generated types are skipped as well.
            foreach (Type t in typeof(Game).Assembly.GetTypes())
                if (!t.IsGenericTypeDefinition && !t.IsDefined(typeof(CompilerGeneratedAttribute)))
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsLiteral && !f.IsInitOnly && f.Name != nameof(initial)) initial[f] = f.GetValue(null);
        }
        foreach (var pair in initial)
        {
            object v = pair.Value;
            // Generic collections are replaced with a new empty instance of the same type rather
            // than the snapshot object, which a previous run may have filled; Engine.objects, for
            // example, becomes a new empty List<GameObject>. All other values are put back as they
            // were snapshotted.
            bool collection = v != null && v.GetType().Namespace == "System.Collections.Generic";
            pair.Key.SetValue(null, collection ? Activator.CreateInstance(v.GetType()) : v);
        }
    }

    static void Frames(int count)
    {
        // Stops early once a script has quit, so a long wait ends at the frame that quit.
        for (int i = 0; i < count && !Engine.quit; i++)
        {
            Engine.Step(Step);
            time += Step;
        }
    }

    /// <summary>Runs one command and returns the screen after it, or null for a blank line or comment.</summary>
    public static string Run(string line)
    {
        // Text after '#' is dropped and runs of spaces are collapsed, so "  press  space # jump"
        // becomes ["press", "space"].
        string[] w = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return null;
        try
        {
            switch (w[0])
            {
                case "press":
                    // Key names are matched ignoring case, so "space" gives KeyCode.Space; the key
                    // is down for this one frame only, because the engine clears it at the end of
                    // the step.
                    Input.Press(Enum.Parse<KeyCode>(w[1], true));
                    Frames(1);
                    break;
                case "mouse":
                    Input.PressMouse(int.Parse(w[1]));
                    Frames(1);
                    break;
                case "click":
                    // Only an object found by name that has a UIEventListener can be clicked; its
                    // onClick gets that object directly, and then one frame runs.
                    GameObject target = GameObject.Find(w[1]);
                    UIEventListener listener = target ? target.GetComponent<UIEventListener>() : null;
                    if (!listener) return "nothing to click named " + w[1];
                    listener.onClick?.Invoke(target);
                    Frames(1);
                    break;
                case "axis":
                    // Every word between the command and the last word forms the axis name, so
                    // "axis Mouse X 0.5" sets "Mouse X" to 0.5; no frame runs, and the value holds
                    // until it is set again.
                    Input.SetAxis(string.Join(" ", w[1..^1]), float.Parse(w[^1]));
                    break;
                case "wait":
                    // Seconds are rounded to whole frames: "wait 1" runs 30 frames, and "wait
                    // 0.01" rounds 0.3 down to 0 frames and only reprints the screen.
                    Frames(Mathf.RoundToInt(float.Parse(w[1]) / Step));
                    break;
                default:
                    return "unknown command: " + w[0];
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            return "usage: press KEY | click NAME | mouse 0|1 | axis NAME VALUE | wait SECONDS";
        }
        return Screen();
    }

    public static string Screen()
    {
        var s = new StringBuilder($"[{time:0.00}s {Application.loadedLevelName}]\n");
        // Only labels on active objects are listed, with line breaks turned into spaces so each
        // label takes one line.
        foreach (UILabel label in Engine.All<UILabel>())
            if (label.gameObject.activeInHierarchy) s.Append($"{label.gameObject.name}: {label.text.Replace('\n', ' ')}\n");
        foreach (TextMesh text in Engine.All<TextMesh>())
            if (text.gameObject.activeInHierarchy)
                s.Append($"text at {text.transform.position}{(text.renderer ? $" alpha {text.renderer.material.color.a:0.00}" : "")}: {text.text.Replace('\n', ' ')}\n");
        AI player = AI.playerAI;
        if (player)
        {
            combatSettings st = player.settings;
            float facing = player.transform.eulerAngles.y;
            string walking = player.GetComponent<Animator>().GetBool("Movement") ? ", walking" : "";
            s.Append($"player {player.gameObject.name} at {player.transform.position} facing {facing:0}{walking} health {st.Health:0.#}/{st.curMaxHealth:0.#} level {st.Level} experience {st.experience:0.#}\n");
            foreach (AI enemy in Engine.All<AI>())
            {
                if (enemy.isPlayer) continue;
                Vector3 d = enemy.transform.position - player.transform.position;
                // Angle from the player's facing to the enemy in the ground plane, wrapped into
                // -180..180. Facing 90 with the enemy at d = (0, 0, 5): atan2 gives 0, then 0 - 90
                // + 180 = 90, which wraps to 90 - 180 = -90, so the enemy lies a quarter turn to
                // the left.
                float bearing = Mathf.Repeat(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - facing + 180f, 360f) - 180f;
                s.Append($"enemy {enemy.gameObject.name} {d.magnitude:0.0} away, bearing {bearing:0}, health {enemy.GetComponent<combatSettings>().Health:0.#}\n");
            }
        }
        Camera cam = Camera.main;
        if (cam)
        {
            Vector3 e = cam.transform.eulerAngles;
            Transform target = cam.GetComponent<MouseOrbit>().target;
            // A parented target is shown as parent/child, for example Knight/LookAt, so a hero's
            // camera point can be told apart by its hero.
            string orbited = !target ? "nothing" : target.parent ? target.parent.gameObject.name + "/" + target.gameObject.name : target.gameObject.name;
            s.Append($"camera at {cam.transform.position} pitch {e.x:0} yaw {e.y:0} orbiting {orbited}\n");
        }
        dayNightCycle sun = dayNightCycle.dayNightScript;
        if (sun)
            s.Append($"sun {sun.dayPhases}{(sun.sunLight.gameObject.activeSelf ? "" : " (off)")} colour {sun.sunLight.color} intensity {sun.sunLight.intensity:0.00}, " +
                $"skybox {sun.SkyboxUpdate.GetColor("_Tint")}, fog {RenderSettings.fogMode} {RenderSettings.fogStartDistance:0}-{RenderSettings.fogEndDistance:0.0}\n");
        if (MusicManager.audioManager)
        {
            GameObject[] songs = MusicManager.audioManager.GetComponent<MusicManager>().songs;
            for (int i = 0; i < songs.Length; i++)
            {
                AudioSource song = songs[i].GetComponent<AudioSource>();
                if (song.isPlaying) s.Append($"song {i} playing at volume {song.volume:0.00}\n");
            }
        }
        var objects = new List<string>();
        // Only active root objects are listed, and characters are left out because the player and
        // enemy lines above already show them.
        foreach (Transform t in Engine.All<Transform>())
            if (!t.parent && t.gameObject.activeInHierarchy && !t.GetComponent<AI>()) objects.Add(Describe(t));
        s.Append("objects: " + string.Join(", ", objects) + "\n");
        // Lists Forest and Cave only where their "<level>_generated" pref equals 1; with only
        // Forest set, the line reads "saved levels: Forest".
        s.Append("saved levels:" + string.Concat(new[] { "Forest", "Cave" }.Where(l => PlayerPrefs.GetInt(l + "_generated") == 1).Select(l => " " + l)));
        return s.ToString();
    }

    /// <summary>A root object's name, with its merged chunks, its light and particles, or its one or two parts.</summary>
    static string Describe(Transform t)
    {
        var parts = new List<Transform>();
        for (int i = 0; i < t.childCount; i++) parts.Add(t.GetChild(i));
        // A root whose first child's name ends in "Chunk" is summarised as terrain; the layer and
        // the shadow settings are read from that first chunk alone, while vertices and colliders
        // are summed over all children.
        if (parts.Count > 0 && parts[0].gameObject.name.EndsWith("Chunk"))
        {
            MeshRenderer r = parts[0].GetComponent<MeshRenderer>();
            return $"{t.gameObject.name} [{parts.Count} chunks on layer {parts[0].gameObject.layer}, {parts.Sum(c => c.GetComponent<MeshFilter>().sharedMesh.vertices.Length)} vertices, " +
                $"{parts.Count(c => c.GetComponent<MeshCollider>())} colliders, shadows {(r.castShadows ? "cast" : "not cast")} and {(r.receiveShadows ? "received" : "not received")}]";
        }
        var notes = new List<string>();
        if (t.gameObject.light) notes.Add("light");
        if (t.gameObject.particleSystem) notes.Add("particles");
        // Child names are listed only when there are one or two children; roots with three or more
        // show only the light and particle notes.
        if (parts.Count <= 2) notes.AddRange(parts.Select(c => c.gameObject.name));
        return t.gameObject.name + (notes.Count > 0 ? " [" + string.Join(", ", notes) + "]" : "");
    }
}
