// Does Unity's part for the game's scripts and no more: registers which of the game's components each scene starts
// (and, in Scenes.cs, what the home view's, a level's and the visual-novel test scene hold), loads FE_LoadingScreen (or
// the scene its first argument names, as a developer opens one in the editor), runs frames and feeds the input lines
// read from stdin to the engine stand-in.
//   frames N                    run N frames (60 a second)
//   click <object path>         press that Button (its onClick, if it is interactable)
//   call <object path> <method> [arg]   SendMessage, standing in for a handler wired in the editor
//   touch X Y / drag X1 Y1 X2 Y2        pointer input at screen points
//   type <text>                 type into the focused InputField and press Return
//   key <KeyCode>               press one key (e.g. key RightArrow)
//   quit                        stop
// A note after " #" on a line is left out.
using System;
using System.Collections.Generic;
using System.IO;
using FrontEnd.DWU;
using GalriVo.DWU;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    static int Main(string[] args)
    {
        RegisterScenes();
        UnityEngine.SceneManagement.SceneManager.LoadScene(args.Length > 0 ? args[0] : "FE_LoadingScreen");
        Engine.Frame();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Contains(" #")) line = line.Substring(0, line.IndexOf(" #"));
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "frames": Run(int.Parse(rest)); break;
                case "click": Click(rest); break;
                case "call": Call(rest); break;
                case "touch": Touch(Floats(rest)); break;
                case "drag": Drag(Floats(rest)); break;
                case "type": Input.QueueText(rest + "\n"); Run(2); break;
                case "key": Input.QueueKeys((KeyCode)Enum.Parse(typeof(KeyCode), rest)); Run(2); break;
                case "quit": return 0;
                default: Console.WriteLine("host: unknown command " + words[0]); break;
            }
        }
        return 0;
    }

    /// <summary>Which of the game's components each scene starts (the tests use the same registry).</summary>
    public static void RegisterScenes()
    {
        Engine.RegisterScene("FE_LoadingScreen", typeof(FE_LoadingScreen), typeof(EventSystem));
        Engine.RegisterScene("FE_StartingPanoply", typeof(FE_StartingPanoply));
        Engine.RegisterScene("FE_OpeningPanoply", typeof(Miverix.Panoply.PanoplyController), typeof(Tardis));
        Engine.RegisterScene("FE_HomeView", Scenes.HomeView);
        Engine.RegisterScene("FE_GameLoadingScreen", typeof(FE_GameLoader));
        Engine.RegisterScene("SeedPanoPlayer", typeof(PanoPlayer));
        Engine.RegisterScene("SDEInfinity", Scenes.VisualNovel);
        string packs = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "storypacks.json"));
        foreach (string scene in StartScenes(JToken.Parse(packs)))
            Engine.RegisterScene(scene, Scenes.Level);
    }

    /// <summary>Every "startScene" the story packs name.</summary>
    static IEnumerable<string> StartScenes(JToken token)
    {
        foreach (JToken t in token.SelectTokens("$..startScene")) yield return (string)t;
    }

    static void Run(int frames)
    {
        for (int i = 0; i < frames && !Application.quitRequested; i++) Engine.Frame();
    }

    static GameObject Find(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null) Console.WriteLine("host: no active object " + path);
        return go;
    }

    static void Click(string path)
    {
        GameObject go = Find(path);
        Button button = go == null ? null : go.GetComponent<Button>();
        if (go != null && button == null) Console.WriteLine("host: no Button on " + path);
        if (button != null) button.OnPointerClick(new PointerEventData(EventSystem.current));
        Run(1);
    }

    static void Call(string rest)
    {
        string[] parts = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        GameObject go = parts.Length >= 2 ? Find(parts[0]) : null;
        if (go == null) return;
        if (parts.Length > 2) go.SendMessage(parts[1], Arg(go, parts[1], parts[2]));
        else go.SendMessage(parts[1]);
        Run(1);
    }

    /// <summary>The argument as the handler's parameter type (bool, number, enum name or text).</summary>
    static object Arg(GameObject go, string method, string text)
    {
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            foreach (System.Reflection.MethodInfo m in mb.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (m.Name == method && m.GetParameters().Length == 1)
                {
                    Type t = m.GetParameters()[0].ParameterType;
                    return t.IsEnum ? Enum.Parse(t, text) : Convert.ChangeType(text, t, System.Globalization.CultureInfo.InvariantCulture);
                }
        return text;
    }

    static float[] Floats(string text)
    {
        return Array.ConvertAll(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
            s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
    }

    static void Touch(float[] p)
    {
        Input.QueuePointer(new Vector2(p[0], p[1]), true);
        Input.QueuePointer(new Vector2(p[0], p[1]), false);
        Run(3);
    }

    static void Drag(float[] p)
    {
        Vector2 from = new Vector2(p[0], p[1]), to = new Vector2(p[2], p[3]);
        Input.QueuePointer(from, true);
        for (int i = 1; i <= 10; i++) Input.QueuePointer(Vector2.Lerp(from, to, i / 10f), true);
        Input.QueuePointer(to, false);
        Run(14);
    }
}
