// Stand-in for Unity's engine API: the screen and the touch input of the stand-in (stand-in-only EngineConsole: show/click/type/toggle/slide/tap/hold/key/wait/quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineConsole
    {
        const string Help = "commands: show [path] | click <path> | type <path> <text> | toggle <path> on|off | slide <path> <value> | " +
                            "tap <x> <y> | hold <x> <y> <frames> | key <KeyCode> | wait <seconds> | quit";

        public static void Run(TextReader input, TextWriter output, bool echo = false)
        {
            int seenErrors = Debug.Errors.Count;
            Loop.Run(0.2f);
            string line;
            while (!Application.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) output.WriteLine("> " + line);
                var text = Execute(line);
                if (text.Length > 0) output.WriteLine(text);
                if (!Application.QuitRequested) Loop.Run(0.2f);
                for (; seenErrors < Debug.Errors.Count; seenErrors++) output.WriteLine("! " + Debug.Errors[seenErrors].Split('\n')[0]);
                output.Flush();
            }
        }

        public static string Execute(string line)
        {
            var p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return "";
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (p[0])
                {
                    case "show": return Show(p.Length > 1 ? line.Trim().Substring(4).Trim() : null);
                    case "click": return Click(Rest(line, 1));
                    case "type":
                    {
                        var (go, msg) = Target(p[1]);
                        var f = go?.GetComponent<InputField>();
                        if (f == null) return msg ?? "no input field at " + p[1];
                        if (!Usable(go, f, out msg)) return msg;
                        var text = Rest(line, 2);
                        f.text = text;
                        f.onEndEdit.Invoke(f.text);
                        return "typed into " + p[1];
                    }
                    case "toggle":
                    {
                        var (go, msg) = Target(p[1]);
                        var t = go?.GetComponent<Toggle>();
                        if (t == null) return msg ?? "no toggle at " + p[1];
                        if (!Usable(go, t, out msg)) return msg;
                        t.isOn = p.Length < 3 ? !t.isOn : p[2] == "on";
                        return p[1] + " is " + (t.isOn ? "on" : "off");
                    }
                    case "slide":
                    {
                        var (go, msg) = Target(p[1]);
                        var s = go?.GetComponent<Slider>();
                        if (s == null) return msg ?? "no slider at " + p[1];
                        if (!Usable(go, s, out msg)) return msg;
                        s.value = float.Parse(p[2], inv);
                        return p[1] + " = " + s.value.ToString(inv);
                    }
                    case "tap":
                    case "hold":
                    {
                        var pos = new Vector2(float.Parse(p[1], inv), float.Parse(p[2], inv));
                        int frames = p[0] == "hold" ? Math.Max(1, int.Parse(p[3])) : 1;
                        Input.SetPointer(pos, true);
                        for (int i = 0; i < frames; i++) Loop.Frame();
                        Input.SetPointer(pos, false);
                        Loop.Frame();
                        return p[0] + " at " + pos;
                    }
                    case "key":
                        Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true));
                        Loop.Frame();
                        return "key " + p[1];
                    case "wait":
                        Loop.Run(float.Parse(p[1], inv));
                        return "";
                    case "quit":
                        Application.Quit();
                        return "bye";
                    case "help": return Help;
                    default: return "unknown command '" + p[0] + "'; " + Help;
                }
            }
            catch (IndexOutOfRangeException) { return "missing arguments; " + Help; }
            catch (FormatException e) { return "bad argument: " + e.Message; }
            catch (ArgumentException e) { return "bad argument: " + e.Message; }
        }

        static string Rest(string line, int words)
        {
            var s = line.Trim();
            for (int i = 0; i < words; i++)
            {
                int sp = s.IndexOf(' ');
                s = sp < 0 ? "" : s.Substring(sp + 1).TrimStart();
            }
            return s;
        }

        // A path is GameObject names joined by '/', from a root object (leading '/' optional); "(Clone)" suffixes may be left out.
        // Active objects are tried first; when the first segment names no root, objects anywhere in the scene are tried.
        public static GameObject Find(string path)
        {
            var segs = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segs.Length == 0) return null;
            var roots = Lifecycle.Roots();
            var hit = Walk(Ordered(roots), segs, 0);
            if (hit != null) return hit;
            var everywhere = Lifecycle.Objects.FindAll(g => !g.destroyed && g.tr.parentField != null);
            return Walk(Ordered(everywhere), segs, 0);
        }

        static List<GameObject> Ordered(List<GameObject> list)
        {
            var active = list.FindAll(g => g.activeInHierarchy);
            active.AddRange(list.FindAll(g => !g.activeInHierarchy));
            return active;
        }

        static bool NameIs(GameObject g, string seg) => g.name == seg || g.name == seg + "(Clone)";

        static GameObject Walk(List<GameObject> candidates, string[] segs, int i)
        {
            foreach (var g in candidates)
            {
                if (!NameIs(g, segs[i])) continue;
                if (i == segs.Length - 1) return g;
                var hit = Walk(Ordered(g.tr.children.ConvertAll(c => c.go)), segs, i + 1);
                if (hit != null) return hit;
            }
            return null;
        }

        static (GameObject, string) Target(string path)
        {
            var go = Find(path);
            return go == null ? (null, "not found: " + path) : (go, null);
        }

        static bool Usable(GameObject go, Selectable s, out string message)
        {
            message = !go.activeInHierarchy ? Path(go) + " is not active" : !s.IsInteractable() || !s.enabled ? Path(go) + " is not interactable" : null;
            return message == null;
        }

        static string Click(string path)
        {
            var (go, msg) = Target(path);
            if (go == null) return msg;
            Selectable target = (Selectable)go.GetComponent<Button>() ?? go.GetComponent<Toggle>();
            if (target == null) return Path(go) + " has no button or toggle";
            if (!Usable(go, target, out msg)) return msg;
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition, pointerPress = go, clickCount = 1 };
            try
            {
                // Handlers are looked up on the target object alone and called in down, up, click
                // order, whereas Unity's event system sends each pointer event to the nearest
                // object up the hierarchy that handles it.
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
                foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
            }
            catch (Exception e) { Loop.Report(e); return "clicked " + Path(go) + " (error: " + e.Message + ")"; }
            return "clicked " + Path(go);
        }

        static string Path(GameObject go)
        {
            var s = go.name;
            for (var t = go.tr.parentField; t != null; t = t.parentField) s = t.name + "/" + s;
            return s;
        }

        static string Show(string path)
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(path)) foreach (var r in Lifecycle.Roots()) { if (r.activeInHierarchy) Print(sb, r, 0); }
            else
            {
                var go = Find(path);
                if (go == null) return "not found: " + path;
                if (!go.activeInHierarchy) return Path(go) + " is not active";
                Print(sb, go, 0);
            }
            return sb.ToString().TrimEnd('\n');
        }

        static void Print(StringBuilder sb, GameObject go, int depth)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (var c in go.components)
                switch (c)
                {
                    case Text t when t.enabled: sb.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"'); break;
                    case InputField f: sb.Append(" [input \"").Append(f.text).Append("\"").Append(f.IsInteractable() ? "" : ", disabled").Append(']'); break;
                    case Button b: sb.Append(b.IsInteractable() && b.enabled ? " [button]" : " [button, disabled]"); break;
                    case Toggle tg: sb.Append(" [toggle ").Append(tg.isOn ? "on" : "off").Append(tg.IsInteractable() ? "" : ", disabled").Append(']'); break;
                    case Slider s: sb.Append(" [slider ").Append(s.value.ToString(CultureInfo.InvariantCulture)).Append(']'); break;
                    case Dropdown d: sb.Append(" [dropdown ").Append(d.value).Append(d.value < d.options.Count ? ": " + d.options[d.value].text : "").Append(']'); break;
                }
            sb.Append('\n');
            foreach (var child in go.tr.children)
                if (child.go.activeInHierarchy) Print(sb, child.go, depth + 1);
        }
    }
}
