// Stand-in for the Unity player: the boot object, the frame loop and the input device commands (used by the tests too).
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    public static bool quitting { get; private set; }

    // Starts the game afresh: the boot object "Main" with GameCore.Main, its parameter set before Awake.
    public static void Boot(string parameter)
    {
        Reset();
        GameObject go = new GameObject("Main");
        go.SetActive(false);
        go.AddComponent<GameCore.Main>().parameter = parameter;
        go.SetActive(true);
        Frames(1);
    }

    // No objects, time from zero, the input released: as a fresh start.
    public static void Reset()
    {
        PlayerLoop.Reset();
        quitting = false;
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !quitting; i++) {
            PlayerLoop.Frame();
            if (PlayerLoop.quitRequested) Quit();
        }
    }

    // One input device command (see DESIGN.md); dump's text is printed and returned.
    public static string Run(string commandLine)
    {
        string[] a = commandLine.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return null;
        string arg = a.Length > 1 ? a[1].Trim() : "";
        switch (a[0]) {
            case "frames": Frames(int.Parse(arg)); return null;
            case "wait": Frames((int)Math.Ceiling(float.Parse(arg, CultureInfo.InvariantCulture) * 60f - 0.001f)); return null;
            case "dump": string d = Dump(); Console.Write(d); return d;
            case "quit": Quit(); return null;
            case "click": Point(arg); EventSystem.SimulatePointerDown(EventSystem.pointedObject); Frames(1); EventSystem.SimulatePointerUp(EventSystem.pointedObject); break; // a tap: pressed for one frame
            case "down":
            case "hold": Point(arg); Input.SetKey(KeyCode.Mouse0, true); EventSystem.SimulatePointerDown(EventSystem.pointedObject); break;
            case "up": if (arg != "") Point(arg); Input.SetKey(KeyCode.Mouse0, false); EventSystem.SimulatePointerUp(EventSystem.pointedObject); break;
            case "key": Input.SetKey(Key(arg), true); Frames(1); Input.SetKey(Key(arg), false); return null;
            case "keydown": Input.SetKey(Key(arg), true); break;
            case "keyup": Input.SetKey(Key(arg), false); break;
            case "mouse": Input.mousePosition = new Vector3(Num(arg, 0), Num(arg, 1), 0); break;
            case "world": Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(Num(arg, 0), Num(arg, 1), Num(arg, 2))); break;
            case "focus": PlayerLoop.SendMessageToAll("OnApplicationFocus", true); break;
            default: throw new ArgumentException("Unknown command: " + commandLine);
        }
        Frames(1);
        return null;
    }

    static void Point(string path)
    {
        GameObject go = Find(path);
        if (go == null) throw new ArgumentException("No active object at " + path);
        EventSystem.pointedObject = go;
    }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    static float Num(string args, int i)
    {
        return float.Parse(args.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[i], CultureInfo.InvariantCulture);
    }

    // An active object by path: from a scene root first, else from an object of the first name at any depth.
    public static GameObject Find(string path)
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        GameObject[] roots = PlayerLoop.Roots();
        foreach (GameObject r in roots) {
            GameObject g = Below(r, parts);
            if (g != null) return g;
        }
        foreach (GameObject r in roots)
            foreach (Transform t in r.GetComponentsInChildren<Transform>()) {
                GameObject g = Below(t.gameObject, parts);
                if (g != null) return g;
            }
        return null;
    }

    static GameObject Below(GameObject g, string[] parts)
    {
        if (g.name != parts[0]) return null;
        Transform t = parts.Length > 1 ? Child(g.transform, parts[1]) : g.transform;
        return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
    }

    // A path below t through active children; "Name#n" is the n-th (from 0) active child of that name.
    static Transform Child(Transform t, string path)
    {
        foreach (string part in path.Split('/')) {
            string[] p = part.Split('#');
            int n = p.Length > 1 ? int.Parse(p[1]) : 0;
            Transform found = null;
            foreach (Transform c in t) if (c.name == p[0] && c.gameObject.activeInHierarchy && n-- == 0) { found = c; break; }
            if ((t = found) == null) return null;
        }
        return t;
    }

    // The active hierarchy, one object a line, with each Text's text and each Toggle/Slider value.
    public static string Dump()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject r in PlayerLoop.Roots()) Dump(r.transform, 0, sb);
        return sb.ToString();
    }

    static void Dump(Transform t, int depth, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy) return;
        sb.Append(' ', depth * 2).Append(t.name);
        foreach (Component c in t.GetComponents<Component>()) {
            if (c is Text) sb.Append(" text=\"").Append(((Text)c).text.Replace("\n", "\\n")).Append('"');
            if (c is Toggle) sb.Append(" isOn=").Append(((Toggle)c).isOn);
            if (c is Slider) sb.Append(" value=").Append(((Slider)c).value.ToString(CultureInfo.InvariantCulture));
        }
        sb.Append('\n');
        foreach (Transform child in t) Dump(child, depth + 1, sb);
    }

    // As when the player closes: OnApplicationQuit to every active object, then every object is destroyed.
    public static void Quit()
    {
        if (quitting) return;
        quitting = true;
        PlayerLoop.SendMessageToAll("OnApplicationQuit");
        foreach (GameObject r in PlayerLoop.Roots()) UnityEngine.Object.DestroyImmediate(r);
    }
}
