// Stand-in for Unity's player (the host program that runs the game): it loads the game assembly, runs the
// [RuntimeInitializeOnLoadMethod] methods in Unity's order around the first scene, and runs frames on a simulated
// clock at 60 frames a second, paced to real time (the game talks to real servers). It stands in for the screen,
// keyboard and touch screen on the console: commands come from standard input or a script file (one per line):
//   key NAME          press a key for one frame: a button of the game's pad (A, B, X, Y, L, R, Up, Down, Left, Right:
//                     the keyboard key the game's own key map binds to it) or any other KeyCode name (Escape, F3 ...)
//   hold NAME on|off  hold or release a key (same names)
//   click PATH        press the button (pointer handler) at that hierarchy path
//   type PATH TEXT    fill the input field at that path
//   wait SECONDS      run frames for that long
//   show              print the active UI: texts, buttons and input fields, by path; in the world also the map, the
//                     hero's cell and facing, and the named things within a few cells (NPCs, events, exits and doors)
//   quit              end the game
//   pause on|off      send the game to the background or bring it back, as a device does (OnApplicationFocus and
//                     OnApplicationPause); while it is away, wait runs no frames
// Usage: dotnet run --project stubs/Player -- [script-file] [--scene NAME] [--fast]
// Settings: PROGRAM_DATA (data folder) and the game's own server settings, from the environment.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 60f;
    static readonly Stopwatch s_Clock = Stopwatch.StartNew();
    static double s_SimSeconds;
    public static bool Fast { get { return s_Fast; } set { s_Fast = value; } }
    static bool s_Fast;

    static int Main(string[] args)
    {
        string script = null, firstScene = "Title";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--fast") s_Fast = true;
            else if (args[i] == "--scene" && i + 1 < args.Length) firstScene = args[++i];
            else script = args[i];
        }
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        EngineLoop.Init();
        Boot(Assembly.Load("Assembly-CSharp"), firstScene);

        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        var reader = script != null ? new StreamReader(script) : Console.In;
        new Thread(() =>
        {
            string line;
            while ((line = reader.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!EngineLoop.QuitRequested)
        {
            if (lines.TryTake(out var line, 0))
            {
                if (!Run(line.Trim())) break;
                continue;
            }
            if (lines.IsCompleted) break;
            Frame();
        }
        EngineLoop.Shutdown();
        return 0;
    }

    /// <summary>Unity's start-up order: SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen,
    /// BeforeSceneLoad, the first scene (Awake/OnEnable, sceneLoaded), then AfterSceneLoad.</summary>
    public static void Boot(Assembly game, string firstScene)
    {
        var methods = new List<(MethodInfo m, RuntimeInitializeLoadType t)>();
        foreach (var type in game.GetTypes())
            foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (a != null && m.GetParameters().Length == 0) methods.Add((m, a.loadType));
            }
        void RunPhase(RuntimeInitializeLoadType t)
        {
            foreach (var (m, lt) in methods)
                if (lt == t)
                {
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
                }
        }
        RunPhase(RuntimeInitializeLoadType.SubsystemRegistration);
        RunPhase(RuntimeInitializeLoadType.AfterAssembliesLoaded);
        RunPhase(RuntimeInitializeLoadType.BeforeSplashScreen);
        SceneRegistry.BeginFirstScene(firstScene);
        RunPhase(RuntimeInitializeLoadType.BeforeSceneLoad);
        SceneRegistry.LoadFirstScene();
        RunPhase(RuntimeInitializeLoadType.AfterSceneLoad);
    }

    public static void Frame()
    {
        EngineLoop.RunFrame(FrameTime);
        s_SimSeconds += FrameTime;
        if (s_Fast) return;
        var ahead = s_SimSeconds - s_Clock.Elapsed.TotalSeconds;
        if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
    }

    static bool Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return true;
        var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "quit": return false;
            case "wait":
                float secs = parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 1f;
                if (EngineLoop.Paused) { Thread.Sleep(TimeSpan.FromSeconds(secs)); return true; }
                for (int i = 0, n = Math.Max(1, (int)Math.Round(secs / FrameTime)); i < n && !EngineLoop.QuitRequested; i++) Frame();
                return true;
            case "key":
            case "hold":
                var key = parts.Length < 2 ? KeyCode.None : KeyOf(parts[1]);
                if (key == KeyCode.None) { Console.WriteLine("? no key " + (parts.Length > 1 ? parts[1] : "")); return true; }
                if (parts[0] == "key") InputDevice.PressKey(key);
                else InputDevice.HoldKey(key, parts.Length < 3 || parts[2] != "off");
                Frame();
                return true;
            case "click":
                Click(line.Substring(6).Trim());
                return true;
            case "type":
                if (parts.Length < 2) return true;
                Type(parts[1], parts.Length > 2 ? parts[2] : "");
                return true;
            case "show":
                Show();
                return true;
            case "pause":
                EngineLoop.SetPaused(parts.Length < 2 || parts[1] != "off");
                return true;
            default:
                Console.WriteLine("? unknown command: " + line);
                return true;
        }
    }

    /// <summary>A pad button goes through the game's own key map (InputMap.GetKey, when the game has one); any other
    /// name is a KeyCode.</summary>
    public static KeyCode KeyOf(string name)
    {
        var map = System.Type.GetType("InputMap, Assembly-CSharp");
        var actions = map?.GetField("Actions", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string[];
        var action = actions?.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        if (action != null) return (KeyCode)map.GetMethod("GetKey", new[] { typeof(string) }).Invoke(null, new object[] { action });
        return Enum.TryParse<KeyCode>(name, true, out var key) ? key : KeyCode.None;
    }

    // ---- the screen: paths, show, click, type ----
    static IEnumerable<GameObject> Walk(GameObject go)
    {
        yield return go;
        for (int i = 0; i < go.transform.childCount; i++)
            foreach (var g in Walk(go.transform.GetChild(i).gameObject)) yield return g;
    }

    public static string PathOf(GameObject go)
    {
        var names = new List<string>();
        for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.name);
        return string.Join("/", names);
    }

    public static GameObject Find(string path)
    {
        foreach (var root in SceneRegistry.AllRootObjects())
            foreach (var go in Walk(root))
                if (go.activeInHierarchy && PathOf(go) == path) return go;
        Console.WriteLine("? nothing active at " + path);
        return null;
    }

    public static void Show()
    {
        foreach (var root in SceneRegistry.AllRootObjects())
            foreach (var go in Walk(root))
            {
                if (!go.activeInHierarchy) continue;
                var path = PathOf(go);
                if (go.GetComponent<InputField>() is InputField input) Console.WriteLine("[input] " + path + " = \"" + input.text + "\"");
                else if (go.GetComponent<Button>() is Button button)
                    Console.WriteLine("[button] " + path + (button.interactable ? "" : " (disabled)") + Label(go));
                else if (go.GetComponent<Text>() is Text text && !string.IsNullOrEmpty(text.text) && go.GetComponentInParent<Button>() == null)
                    Console.WriteLine("[text] " + path + ": " + text.text.Replace("\n", "\\n"));
                else if (go.GetComponent<TMPro.TMP_Text>() is TMPro.TMP_Text tmp && !string.IsNullOrEmpty(tmp.text) && go.GetComponentInParent<Button>() == null)
                    Console.WriteLine("[text] " + path + ": " + tmp.text.Replace("\n", "\\n"));
            }
        foreach (var label in GUI.Shown) Console.WriteLine("[gui] " + label);
        ShowWorld();
        Console.Out.Flush();
    }

    /// <summary>What the screen shows of the world: the map, the hero's cell and facing, and the named things within
    /// a few cells (NPCs by their talk name, shown events, exits and doors with where they lead, parked tanks).</summary>
    static void ShowWorld()
    {
        var hero = GameManager.GetInstance() != null ? GameManager.GetInstance().player : null;
        var map = UnityEngine.Object.FindObjectOfType<GameSceneControl>();
        if (hero == null || !hero.activeInHierarchy || map == null) return;
        Vector3 at = hero.transform.position;
        var facing = typeof(PlayerContorlNew).GetField("directionRecord", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hero.GetComponent<PlayerContorlNew>());
        Console.WriteLine("[world] " + map.name + (string.IsNullOrEmpty(map.townId) ? "" : " (town " + map.townId + ")") + ": hero at " + Cell(at) + " facing " + facing);
        foreach (var root in SceneRegistry.AllRootObjects())
            foreach (var go in Walk(root))
            {
                Vector3 d = go.transform.position - at;
                string what = go.activeInHierarchy && go != hero && Mathf.Abs(d.x) < 5.5f && Mathf.Abs(d.y) < 5.5f ? Named(go) : null;
                if (what == null) continue;
                int dx = Mathf.RoundToInt(d.x), dy = Mathf.RoundToInt(d.y);
                Console.WriteLine("[world]   " + what + " at " + Cell(go.transform.position) + ":" + (dx == 0 ? "" : " " + Math.Abs(dx) + (dx > 0 ? " right" : " left"))
                    + (dy == 0 ? "" : " " + Math.Abs(dy) + (dy > 0 ? " up" : " down")) + (dx == 0 && dy == 0 ? " here" : ""));
            }
    }

    static string Cell(Vector3 p) { return "(" + p.x.ToString("0.#", CultureInfo.InvariantCulture) + "," + p.y.ToString("0.#", CultureInfo.InvariantCulture) + ")"; }

    static string Named(GameObject go)
    {
        if (go.GetComponent<NpcControl>() is NpcControl npc) return "NPC " + (string.IsNullOrEmpty(npc.talkName) ? go.name : npc.talkName);
        if (go.GetComponent<TpsiteControl>() is TpsiteControl tp) return "exit " + go.name + " to " + tp.locId + "/" + tp.tpId;
        if (go.GetComponent<DoorControl>() is DoorControl door) return "door " + go.name + " to " + door.toSceneName;
        if (go.GetComponent<DoorToScene>() is DoorToScene door2) return "door " + go.name + " to " + door2.toSceneName;
        if (go.GetComponent<Event_ICDoor>() is Event_ICDoor card) return "door " + card.doorName + " (needs " + card.needItemId + ")";
        if (go.GetComponent<StopTankContorl>() is StopTankContorl tank) return "tank " + tank.tankId;
        // another player on the map, by the name over his head
        if (go.GetComponent<HeadNamePlate>() != null && go.GetComponentInChildren<TMPro.TMP_Text>() is TMPro.TMP_Text plate) return "player " + plate.text;
        // an event the screen shows (a hidden one has nothing drawn)
        if (go.GetComponent<I_Event>() is Component ev && go.GetComponentInChildren<SpriteRenderer>() != null) return "event " + ev.GetType().Name + " " + go.name;
        return null;
    }

    static string Label(GameObject button)
    {
        var t = button.GetComponentInChildren<Text>();
        if (t != null && !string.IsNullOrEmpty(t.text)) return " \"" + t.text + "\"";
        var tmp = button.GetComponentInChildren<TMPro.TMP_Text>();
        return tmp != null && !string.IsNullOrEmpty(tmp.text) ? " \"" + tmp.text + "\"" : "";
    }

    static T Handler<T>(GameObject go) where T : class
    {
        for (var t = go.transform; t != null; t = t.parent)
            foreach (var c in t.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) return h;
        return null;
    }

    public static void Click(string path)
    {
        var go = Find(path);
        if (go == null) return;
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerPress = go, pointerId = -1 };
        InputDevice.HoldMouseButton(0, true);
        Handler<IPointerDownHandler>(go)?.OnPointerDown(data);
        Frame();
        InputDevice.HoldMouseButton(0, false);
        Handler<IPointerUpHandler>(go)?.OnPointerUp(data);
        var click = Handler<IPointerClickHandler>(go);
        if (click == null) Console.WriteLine("? nothing to click at " + path);
        else click.OnPointerClick(data);
        Frame();
    }

    public static void Type(string path, string text)
    {
        var go = Find(path);
        if (go == null) return;
        var input = go.GetComponent<InputField>();
        if (input != null) input.text = text;
        else Console.WriteLine("? no input field at " + path);
        Frame();
    }
}
