// Stand-in helper (not engine API): the screen and the person in front of it. Lines such as "click NAME",
// "type NAME TEXT", "key KEY", "screen", "quit" act as a person would: a pointer click on the active object of that
// name (pointer enter, down, up, click through the EventSystems handlers, so Button.onClick and every
// IPointerClickHandler run), typing into an input field, a key press through the input actions, reading the texts
// shown. Execute runs one line on the loop thread; RunStdin feeds it from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Turns one text command into simulated UI input or a readout. Execute splits off the command
    /// word, runs it inside EngineLoop.Run and turns any exception into an "error:" answer.
    /// RunStdin's reader thread hands each line to Ask, which posts Execute to the loop and blocks
    /// up to 30 seconds for the answer. Named finds objects by exact name, then ignoring case, then
    /// without "(Clone)", or by a Parent/Child path, and Pick keeps the best-scored one, the last
    /// in m_Order on ties. The static s_Hovered carries the last hovered object between clicks, so
    /// Hover sends exit events only to the ancestors it leaves.
    /// </summary>
    public static class EngineConsole
    {
        const string Usage =
            "commands: click NAME | type NAME TEXT | key KEY | screen | wait NAME | sleep SECONDS | quit  " +
            "(NAME may be quoted or a path such as Parent/Child)";

        static GameObject s_Hovered;

        /// <summary>Runs one console line now (call it on the loop thread) and returns the answer to print.</summary>
        public static string Execute(string line)
        {
            if (line == null) return string.Empty;
            line = line.Trim();
            if (line.Length == 0) return string.Empty;
            string cmd = line, rest = string.Empty;
            int sp = IndexOfSpace(line);
            if (sp > 0) { cmd = line.Substring(0, sp); rest = line.Substring(sp + 1).Trim(); }

            string result = null;
            EngineLoop.Run(() =>
            {
                try
                {
                    switch (cmd.ToLowerInvariant())
                    {
                        case "click": result = Click(Unquote(rest)); break;
                        case "type": result = Type(rest); break;
                        case "key": result = Key(rest); break;
                        case "screen": result = ScreenText(); break;
                        case "wait": result = IsShown(Unquote(rest)) ? "shown: " + Unquote(rest) : "not shown: " + Unquote(rest); break;
                        case "quit":
                        case "exit": EngineLoop.QuitRequested = true; result = "quitting"; break;
                        case "help":
                        case "?": result = Usage; break;
                        default: result = "unknown command '" + cmd + "'; " + Usage; break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    result = "error: " + e.Message;
                }
            });
            return result ?? string.Empty;
        }

        /// <summary>Reads standard input on a background thread; each line runs on the loop (EngineLoop.Post) and its
        /// answer goes to standard output. "sleep S" pauses the reading S real seconds; "wait NAME" pauses it until an
        /// active object of that name exists (30 s at most).</summary>
        public static void RunStdin()
        {
            var thread = new Thread(() =>
            {
                string line;
                while ((line = SafeReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int sp = IndexOfSpace(line);
                    string cmd = (sp > 0 ? line.Substring(0, sp) : line).ToLowerInvariant();
                    string rest = sp > 0 ? line.Substring(sp + 1).Trim() : string.Empty;
                    if (cmd == "sleep")
                    {
                        float s;
                        if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out s) && s > 0f)
                            Thread.Sleep((int)(s * 1000f));
                        continue;
                    }
                    if (cmd == "wait" && rest.Length > 0)
                    {
                        var deadline = DateTime.UtcNow.AddSeconds(30);
                        string answer = null;
                        while (!EngineLoop.QuitRequested && DateTime.UtcNow < deadline)
                        {
                            answer = Ask(line);
                            if (answer.StartsWith("shown")) break;
                            Thread.Sleep(100);
                        }
                        Console.WriteLine(answer != null && answer.StartsWith("shown") ? answer : "timed out waiting for " + rest);
                        continue;
                    }
                    string result = Ask(line);
                    if (!string.IsNullOrEmpty(result)) Console.WriteLine(result);
                    if (cmd == "quit" || cmd == "exit") break;
                }
            });
            thread.IsBackground = true;
            thread.Name = "EngineConsole stdin";
            thread.Start();
        }

        static string SafeReadLine()
        {
            try { return Console.In.ReadLine(); }
            catch (Exception) { return null; }
        }

        static string Ask(string line)
        {
            string result = null;
            using (var done = new ManualResetEventSlim(false))
            {
                EngineLoop.Post(() =>
                {
                    try { result = Execute(line); }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(30))) return "(the frame loop did not answer)";
            }
            return result ?? string.Empty;
        }

        // ------------------------------------------------------------------ finding objects

        static int IndexOfSpace(string s)
        {
            for (int i = 0; i < s.Length; i++) if (char.IsWhiteSpace(s[i])) return i;
            return -1;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0]) return s.Substring(1, s.Length - 2);
            return s;
        }

        static bool Matches(GameObject go, string name, StringComparison cmp)
        {
            if (string.Equals(go.name, name, cmp)) return true;
            if (name.IndexOf('/') < 0) return false;
            var parts = name.Split('/');
            var t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || !string.Equals(t.name, parts[i], cmp)) return false;
                t = t.parent;
            }
            return true;
        }

        /// <summary>Active-in-hierarchy objects with that name (exact, else ignoring case), oldest first.</summary>
        static List<GameObject> Named(string name)
        {
            var list = new List<GameObject>();
            if (string.IsNullOrEmpty(name)) return list;
            var all = GameObject.AllObjects;
            foreach (var go in all)
                if (go.activeInHierarchy && Matches(go, name, StringComparison.Ordinal)) list.Add(go);
            if (list.Count == 0)
                foreach (var go in all)
                    if (go.activeInHierarchy && Matches(go, name, StringComparison.OrdinalIgnoreCase)) list.Add(go);
            if (list.Count == 0)
                foreach (var go in all)
                    if (go.activeInHierarchy && WithoutClone(go.name).Equals(name, StringComparison.OrdinalIgnoreCase)) list.Add(go);
            list.Sort((a, b) => a.m_Order.CompareTo(b.m_Order));
            return list;
        }

        /// <summary>The name without the "(Clone)" suffixes that Instantiate adds.</summary>
        static string WithoutClone(string n)
        {
            n = n.Trim();
            while (n.EndsWith("(Clone)")) n = n.Substring(0, n.Length - 7).TrimEnd();
            return n;
        }

        /// <summary>The best-scored object; ties go to the most recently created.</summary>
        static GameObject Pick(List<GameObject> list, Func<GameObject, int> score)
        {
            GameObject best = null;
            int bestScore = int.MinValue;
            foreach (var go in list)
            {
                int s = score(go);
                if (s >= bestScore) { best = go; bestScore = s; }
            }
            return best;
        }

        static bool Reachable(GameObject go)
        {
            return UIHelpers.CanvasesEnabled(go.transform) && UIHelpers.GroupsBlockRaycasts(go.transform);
        }

        static bool IsShown(string name)
        {
            foreach (var go in Named(name))
                if (UIHelpers.CanvasesEnabled(go.transform)) return true;
            return false;
        }

        static Vector2 ScreenPoint(GameObject go)
        {
            var canvas = UIHelpers.NearestCanvas(go.transform);
            if (canvas != null) UIHelpers.DriveRootCanvas(canvas.rootCanvas);
            Rect r;
            if (UIHelpers.ScreenRect(go.transform, UIHelpers.CanvasCamera(canvas), out r)) return r.center;
            if (!(go.transform is RectTransform))
            {
                var cam = Camera.main;
                if (cam != null)
                {
                    var p = cam.WorldToScreenPoint(go.transform.position);
                    return new Vector2(p.x, p.y);
                }
            }
            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        // ------------------------------------------------------------------ click

        static string Click(string name)
        {
            if (name.Length == 0) return "usage: click NAME";
            var list = Named(name);
            if (list.Count == 0) return "no active object named " + name;
            var go = Pick(list, g =>
            {
                bool own = ExecuteEvents.CanHandleEvent<IPointerClickHandler>(g);
                bool any = own || ExecuteEvents.GetEventHandler<IPointerClickHandler>(g) != null;
                bool reach = Reachable(g);
                return (reach ? 4 : 0) + (own ? 2 : 0) + (any ? 1 : 0);
            });
            if (!Reachable(go)) return name + " does not take clicks (a disabled Canvas or a CanvasGroup blocks it)";

            var es = EventSystem.current;
            var pos = ScreenPoint(go);
            var ped = new PointerEventData(es)
            {
                button = PointerEventData.InputButton.Left,
                position = pos,
            };

            Hover(go, ped);

            // a press elsewhere than the selected object takes the selection away (as the input module does)
            var selectGo = ExecuteEvents.GetEventHandler<ISelectHandler>(go);
            if (es != null)
            {
                if (selectGo != es.currentSelectedGameObject) es.SetSelectedGameObject(null, ped);
            }
            else if (Selectable.s_SelectedWithoutSystem != null && Selectable.s_SelectedWithoutSystem.gameObject != selectGo)
            {
                Selectable.DeselectWithoutSystem();
            }

            var pressed = ExecuteEvents.ExecuteHierarchy(go, ped, ExecuteEvents.pointerDownHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (pressed == null) pressed = clickHandler;
            ped.pointerPress = pressed;

            if (pressed != null) ExecuteEvents.Execute(pressed, ped, ExecuteEvents.pointerUpHandler);
            bool clicked = false;
            string state = InteractableState(clickHandler) == false ? " (not interactable)" : string.Empty; // before the click turns it off
            if (pressed != null && pressed == clickHandler)
                clicked = ExecuteEvents.Execute(clickHandler, ped, ExecuteEvents.pointerClickHandler);
            ped.pointerPress = null;

            if (clicked)
            {
                string via = clickHandler != go ? " (handled by " + clickHandler.name + ")" : string.Empty;
                return "clicked " + name + via + state;
            }
            if (pressed != null) return "pressed " + name + " (no click handler took it)";
            return name + " has no click handler";
        }

        static void Hover(GameObject go, PointerEventData ped)
        {
            var old = s_Hovered;
            if (old == go) { ped.pointerEnter = go; return; }
            Transform common = null;
            if (old != null)
                for (var t = old.transform; t != null && common == null; t = t.parent)
                    if (go.transform == t || go.transform.IsChildOf(t)) common = t;
            if (old != null)
                for (var t = old.transform; t != null && t != common; t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, ped, ExecuteEvents.pointerExitHandler);
            s_Hovered = go;
            ped.pointerEnter = go;
            for (var t = go.transform; t != null && t != common; t = t.parent)
            {
                ped.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, ped, ExecuteEvents.pointerEnterHandler);
            }
        }

        /// <summary>null when the object shows no interactable state; else Selectable.IsInteractable() or a bool
        /// property named interactable/IsInteractable of its click handler.</summary>
        static bool? InteractableState(GameObject go)
        {
            if (go == null) return null;
            var sel = go.GetComponent<Selectable>();
            if (sel != null) return sel.IsInteractable();
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is IPointerClickHandler)) continue;
                foreach (var n in new[] { "IsInteractable", "interactable" })
                {
                    var p = c.GetType().GetProperty(n, BindingFlags.Public | BindingFlags.Instance);
                    if (p != null && p.PropertyType == typeof(bool) && p.GetIndexParameters().Length == 0 && p.CanRead)
                        return (bool)p.GetValue(c) && UIHelpers.GroupsInteractable(go.transform);
                }
            }
            return null;
        }

        // ------------------------------------------------------------------ type

        static bool TakesTyping(GameObject go)
        {
            return go.GetComponent<TMP_InputField>() != null || go.GetComponent<TMP_Dropdown>() != null || go.GetComponent<Slider>() != null;
        }

        static string Type(string rest)
        {
            if (rest.Length == 0) return "usage: type NAME TEXT";
            string name = null, text = null;
            if (rest[0] == '"' || rest[0] == '\'')
            {
                int close = rest.IndexOf(rest[0], 1);
                if (close > 0)
                {
                    name = rest.Substring(1, close - 1);
                    text = rest.Substring(close + 1).TrimStart();
                }
            }
            if (name == null)
            {
                // the longest leading words that name an active field (names may hold spaces)
                var cuts = new List<int> { rest.Length };
                for (int i = rest.Length - 1; i > 0; i--) if (rest[i] == ' ') cuts.Add(i);
                foreach (var cut in cuts)
                {
                    string n = rest.Substring(0, cut).TrimEnd();
                    if (Named(n).Exists(TakesTyping)) { name = n; text = cut < rest.Length ? rest.Substring(cut + 1) : string.Empty; break; }
                }
                if (name == null)
                {
                    int s = IndexOfSpace(rest);
                    name = s > 0 ? rest.Substring(0, s) : rest;
                    text = s > 0 ? rest.Substring(s + 1) : string.Empty;
                }
            }

            var list = Named(name);
            if (list.Count == 0) return "no active object named " + name;
            var go = Pick(list, g => (TakesTyping(g) ? 2 : 0) + (Reachable(g) ? 1 : 0));

            var field = go.GetComponent<TMP_InputField>();
            if (field != null)
            {
                if (!field.isActiveAndEnabled) return name + " is disabled";
                if (!field.IsInteractable() || field.readOnly) return name + " is not interactable";
                // a person clicks into the field first (the click moves the selection), then types
                if (!field.isFocused)
                {
                    Click(go, field);
                    field.ActivateInputFieldInternal();
                }
                field.text = text;
                return "typed into " + name + ": " + field.DisplayText(field.text);
            }

            var dropdown = go.GetComponent<TMP_Dropdown>();
            if (dropdown != null)
            {
                if (!dropdown.IsInteractable()) return name + " is not interactable";
                int index = dropdown.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
                int n;
                if (index < 0 && int.TryParse(text, out n) && n >= 0 && n < dropdown.options.Count) index = n;
                if (index < 0) return name + " has no option " + text;
                dropdown.value = index;
                return name + ": chose " + dropdown.options[index].text;
            }

            var slider = go.GetComponent<Slider>();
            if (slider != null)
            {
                if (!slider.IsInteractable()) return name + " is not interactable";
                float v;
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return "not a number: " + text;
                slider.value = v;
                return name + ": " + slider.value.ToString(CultureInfo.InvariantCulture);
            }
            return name + " is not an input field";
        }

        // selection change of a click into a field, without running the field's other handlers
        static void Click(GameObject go, Selectable field)
        {
            var es = EventSystem.current;
            if (es != null)
            {
                if (es.currentSelectedGameObject != go) es.SetSelectedGameObject(go);
            }
            else field.Select();
        }

        // ------------------------------------------------------------------ key

        static string Key(string keyName)
        {
            keyName = keyName.Trim();
            if (keyName.Length == 0) return "usage: key KEY";
            InputSystem.Key key;
            bool known = Keyboard.TryParseKey(keyName, out key);
            if (!InputSimulator.PressKey(keyName)) return "unknown key " + keyName;
            // Enter in a focused single-line field submits it
            if (known && (key == InputSystem.Key.Enter || key == InputSystem.Key.NumpadEnter))
                foreach (var f in Object.FindObjectsOfType<TMP_InputField>())
                    if (f.isFocused && f.lineType != TMP_InputField.LineType.MultiLineNewline) f.Submit();
            return "pressed " + keyName;
        }

        // ------------------------------------------------------------------ screen

        /// <summary>The UI a person sees, one "ObjectName: text" line per text, button, toggle, field, in hierarchy order.</summary>
        static string ScreenText()
        {
            var roots = new List<GameObject>();
            foreach (var go in GameObject.AllObjects)
                if (go.transform.parent == null && go.activeInHierarchy) roots.Add(go);
            roots.Sort((a, b) => a.m_Order.CompareTo(b.m_Order));
            var lines = new List<string>();
            var used = new HashSet<TMP_Text>();
            foreach (var r in roots) Walk(r.transform, lines, used);
            return lines.Count == 0 ? "(nothing on screen)" : string.Join("\n", lines);
        }

        static void Walk(Transform t, List<string> lines, HashSet<TMP_Text> used)
        {
            var go = t.gameObject;
            if (!go.activeInHierarchy) return;
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            if (UIHelpers.GroupAlpha(t) > 0f) Describe(go, lines, used);
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), lines, used);
        }

        static void Describe(GameObject go, List<string> lines, HashSet<TMP_Text> used)
        {
            var field = Enabled(go.GetComponent<TMP_InputField>());
            if (field != null)
            {
                if (field.textComponent != null) used.Add(field.textComponent);
                var ph = field.placeholder as TMP_Text;
                if (ph != null) used.Add(ph);
                string shown = field.text.Length > 0
                    ? field.DisplayText(field.text)
                    : (ph != null && ph.text.Length > 0 ? "(" + Plain(ph) + ")" : string.Empty);
                lines.Add(go.name + ": [input" + (field.isFocused ? ", focused" : string.Empty) +
                          (field.IsInteractable() ? string.Empty : ", disabled") + "] " + shown);
                return;
            }
            var dropdown = Enabled(go.GetComponent<TMP_Dropdown>());
            if (dropdown != null)
            {
                if (dropdown.captionText != null) used.Add(dropdown.captionText);
                var opts = new List<string>();
                foreach (var o in dropdown.options) opts.Add(o.text);
                string cur = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : string.Empty;
                lines.Add(go.name + ": [dropdown] " + cur + " {" + string.Join(", ", opts) + "}");
                return;
            }
            var slider = Enabled(go.GetComponent<Slider>());
            if (slider != null)
            {
                lines.Add(go.name + ": [slider] " + slider.value.ToString("0.###", CultureInfo.InvariantCulture) + " (" +
                          slider.minValue.ToString(CultureInfo.InvariantCulture) + ".." +
                          slider.maxValue.ToString(CultureInfo.InvariantCulture) + ")");
            }
            var toggle = Enabled(go.GetComponent<Toggle>());
            if (toggle != null)
            {
                lines.Add(go.name + ": [" + (toggle.isOn ? "x" : " ") + "]" + (toggle.IsInteractable() ? string.Empty : " (disabled)") + Label(go, used));
                return;
            }
            bool clickable = false;
            foreach (var c in go.GetComponents<Component>())
                if (c is IPointerClickHandler && (!(c is Behaviour b) || b.enabled)) { clickable = true; break; }
            if (clickable)
            {
                var own = OwnText(go);
                string label = Label(go, used);
                lines.Add(go.name + ": [button" + (InteractableState(go) == false ? ", disabled" : string.Empty) + "]" + label);
                if (own == null) return;
            }
            var text = Enabled(go.GetComponent<TMP_Text>());
            if (text != null && !used.Contains(text) && text.color.a > 0f)
            {
                string s = Plain(text);
                if (s.Length > 0) lines.Add(go.name + ": " + s);
            }
        }

        static T Enabled<T>(T c) where T : Behaviour
        {
            return c != null && c.enabled ? c : null;
        }

        static TMP_Text OwnText(GameObject go)
        {
            var t = go.GetComponent<TMP_Text>();
            return t != null && t.enabled && Plain(t).Length > 0 ? t : null;
        }

        /// <summary>" label" from the first visible non-empty text at or under go (then not listed again).</summary>
        static string Label(GameObject go, HashSet<TMP_Text> used)
        {
            foreach (var t in go.GetComponentsInChildren<TMP_Text>())
            {
                if (!t.enabled || used.Contains(t) || t.color.a <= 0f || UIHelpers.GroupAlpha(t.transform) <= 0f) continue;
                string s = Plain(t);
                if (s.Length == 0) continue;
                used.Add(t);
                return " " + s;
            }
            return string.Empty;
        }

        static string Plain(TMP_Text t)
        {
            var s = t.GetParsedText().Replace("\r", string.Empty).Trim();
            return s.Replace("\n", " | ");
        }
    }
}
