// The engine's part, for running the game here: sets the data folder, the save folder and the
// server address, puts App on a GameObject, runs frames in real time, and passes typed input to
// a named handler on a component, as an inspector-bound button would. The log goes to the console.
//
//   dotnet run --project host -- [--data DIR] [--save DIR] [--server URL] [--seconds N] [--fps N]
//
// Input, one command a line on stdin:
//   call <GameObject> <Component> <Method> [argument]   invoke a handler (argument: int, float, bool or text)
//   click <GameObject>                                   tap the active object of that name or path end (m_superChargerDisplay/m_button)
//   pause | resume                                       the OS sending the app to the background and back
//   back                                                 the device's back key
//   touch <N>                                            holds N fingers still on the screen (0 lifts them)
//   swipe left|right <GameObject>                        swipes a finger across the middle of the screen over that object, leftwards or rightwards
//   quit
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        string data = null, save = Path.Combine(Directory.GetCurrentDirectory(), ".run", "save"), server = null;
        float seconds = float.PositiveInfinity, fps = 30f;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--save": save = args[i + 1]; break;
                case "--server": server = args[i + 1]; break;
                case "--seconds": seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                case "--fps": fps = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        if (data != null) Resources.RootPath = Path.GetFullPath(data);
        UnityEngine.Application.persistentDataPath = Path.GetFullPath(save);
        if (server != null)
        {
            // The game reads its server address from its connection settings.
            var configs = MelriLor.Core.ConfigManager.Instance;
            configs.GetConfig<MelriLor.PCubed.ConnectionConfig>().ServerURL = server.TrimEnd('/');
            configs.GetConfig<AppServer.ConnectionConfig>().ServerURL = server.TrimEnd('/');
        }

        var input = new ConcurrentQueue<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Enqueue(line); }) { IsBackground = true }.Start();

        var app = new GameObject("App");
        app.AddComponent<App>();

        float frame = 1f / fps;
        var clock = Stopwatch.StartNew();
        for (long n = 1; n * frame <= seconds && !FrameLoop.QuitRequested; n++)
        {
            string line;
            while (input.TryDequeue(out line)) Handle(line.Trim());
            FrameLoop.Step(frame);
            var wait = TimeSpan.FromSeconds(n * frame) - clock.Elapsed;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
        }
        FrameLoop.SendApplicationPause(true);
        return 0;
    }

    static void Handle(string line)
    {
        var words = line.Split(new[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "quit": UnityEngine.Application.Quit(); return;
            case "pause": FrameLoop.SendApplicationPause(true); return;
            case "resume": FrameLoop.SendApplicationPause(false); return;
            case "back": FrameLoop.PressKey(KeyCode.Escape); return;
            case "touch":
                int fingers;
                if (words.Length < 2 || !int.TryParse(words[1], out fingers)) break;
                FrameLoop.HoldFingers(fingers);
                return;
            case "click":
                if (words.Length < 2) break;
                Click(words[1]);
                return;
            case "swipe":
                if (words.Length < 3 || (words[1] != "left" && words[1] != "right")) break;
                Swipe(words[2], words[1] == "left");
                return;
            case "call":
                if (words.Length < 4) break;
                Call(words[1], words[2], words[3], words.Length > 4 ? words[4] : null);
                return;
        }
        Console.WriteLine("? " + line);
    }

    static void Call(string objectName, string componentName, string methodName, string argument)
    {
        var target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .FirstOrDefault(c => c.gameObject.name == objectName && c.GetType().Name == componentName);
        if (target == null) { Console.WriteLine("no " + componentName + " on " + objectName); return; }
        var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1));
        if (method == null) { Console.WriteLine("no " + methodName + " on " + componentName); return; }
        var parameters = method.GetParameters();
        var values = parameters.Length == 0 ? null : new[] { Convert(argument, parameters[0].ParameterType) };
        try
        {
            object answer = method.Invoke(target, values);
            // A method that answers (a getter: the state of a button) prints its answer.
            if (method.ReturnType != typeof(void)) Console.WriteLine(objectName + " " + componentName + " " + methodName + ": " + answer);
        }
        catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
    }

    /// <summary>Taps the active object named so, or whose path ends so, as a finger would.</summary>
    static void Click(string path)
    {
        var target = FindActive(path);
        if (target == null) { Console.WriteLine("no " + path); return; }
        FrameLoop.Tap(target.gameObject);
    }

    /// <summary>Swipes a finger across the middle of the screen over the active object named so, or whose path ends so.</summary>
    static void Swipe(string path, bool leftwards)
    {
        var target = FindActive(path);
        if (target == null) { Console.WriteLine("no " + path); return; }
        float y = Screen.height / 2f, right = Screen.width * 0.75f, left = Screen.width * 0.25f;
        FrameLoop.Swipe(target.gameObject, new Vector2(leftwards ? right : left, y), new Vector2(leftwards ? left : right, y));
    }

    static Transform FindActive(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => PathOf(t).EndsWith("/" + path));
    }

    /// <summary>The object's path from its root, "/m_topbar/m_superChargerDisplay/m_button".</summary>
    static string PathOf(Transform transform)
    {
        return transform == null ? "" : PathOf(transform.parent) + "/" + transform.name;
    }

    static object Convert(string text, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, text);
        return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
