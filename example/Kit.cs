// The start: small helpers the scene builders use to make the objects a scene file would hold.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Stands in for a persistent listener set in the editor (a button's On Click list pointing at a method of
/// another object). Its target is a serialized reference, so Instantiate points the clone's wire at the clone's
/// target, as the engine does with persistent listeners.
/// </summary>
public class ClickWire : MonoBehaviour
{
    public Component target;
    public string method;
    public string argument;
    public string eventName = "onClick";

    void Awake()
    {
        foreach (var c in GetComponents<Component>())
        {
            if (c == this || c == null) continue;
            var ev = ReadEvent(c, eventName);
            if (ev == null) continue;
            ev.AddListener(Call);
            return;
        }
        Debug.LogWarning("ClickWire on " + name + ": no " + eventName + " to listen to");
    }

    static UnityEvent ReadEvent(Component c, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var f = c.GetType().GetField(name, flags);
        if (f != null && typeof(UnityEvent).IsAssignableFrom(f.FieldType)) return (UnityEvent)f.GetValue(c);
        var p = c.GetType().GetProperty(name, flags);
        if (p != null && typeof(UnityEvent).IsAssignableFrom(p.PropertyType)) return (UnityEvent)p.GetValue(c);
        return null;
    }

    public void Call()
    {
        if (target == null) return;
        bool hasArg = !string.IsNullOrEmpty(argument);
        var m = Kit.FindMethod(target.GetType(), method, hasArg);
        if (m == null) { Debug.LogError("ClickWire: " + target.GetType().Name + "." + method + " not found"); return; }
        var ps = m.GetParameters();
        var args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            if (i == 0 && hasArg) args[0] = Convert.ChangeType(argument, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            else args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
        }
        m.Invoke(target, args);
    }
}

public static class Kit
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static MethodInfo FindMethod(Type t, string name, bool withArgument)
    {
        MethodInfo best = null;
        for (var b = t; b != null; b = b.BaseType)
            foreach (var m in b.GetMethods(All | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name) continue;
                int n = m.GetParameters().Length;
                if (withArgument ? n >= 1 : true) { if (best == null || n < best.GetParameters().Length) best = m; }
            }
        return best;
    }

    /// <summary>Sets a serialized field by name (private fields and [field: SerializeField] properties too).</summary>
    public static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, All | BindingFlags.DeclaredOnly) ?? t.GetField("<" + field + ">k__BackingField", All | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    public static T Get<T>(object target, string field)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, All | BindingFlags.DeclaredOnly) ?? t.GetField("<" + field + ">k__BackingField", All | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A scene object (or a child of parent).</summary>
    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = Obj(name, parent);
        return go.AddComponent<T>();
    }

    /// <summary>A UI object (RectTransform) under parent.</summary>
    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    public static T Ui<T>(string name, Transform parent) where T : Component
    {
        return Ui(name, parent).AddComponent<T>();
    }

    /// <summary>The input objects each scene file holds: the EventSystem and the game's InputHandler (neither outlives its scene).</summary>
    public static void SceneInput()
    {
        Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        Add<InputHandler>("InputHandler");
    }

    /// <summary>A root canvas (Canvas + GraphicRaycaster) that the UI of a manager lives under.</summary>
    public static GameObject Canvas(string name, int sortingOrder = 0)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        go.GetComponent<Canvas>().sortingOrder = sortingOrder;
        return go;
    }

    public static TMP_Text Text(string name, Transform parent, string text = "")
    {
        var t = Ui<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    public static TMP_InputField Input(string name, Transform parent, bool password = false)
    {
        var go = Ui(name, parent, typeof(Image));
        var field = go.AddComponent<TMP_InputField>();
        field.textComponent = Text("Text", go.transform);
        if (password) field.inputType = TMP_InputField.InputType.Password;
        return field;
    }

    /// <summary>A Button with a label; a click calls target.method(argument) like an editor-set On Click entry.</summary>
    public static Button Button(string name, Transform parent, Component target = null, string method = null, string label = null, string argument = null)
    {
        var go = Ui(name, parent, typeof(Image));
        var b = go.AddComponent<Button>();
        if (label != null) Text("Label", go.transform, label);
        if (target != null) Wire(go, target, method, argument);
        return b;
    }

    /// <summary>Adds an editor-style On Click entry to an object that has a Button or UIButton.</summary>
    public static void Wire(GameObject go, Component target, string method, string argument = null)
    {
        var w = go.AddComponent<ClickWire>();
        w.target = target;
        w.method = method;
        w.argument = argument;
    }

    /// <summary>An inactive prefab template outside the scene with the given components.</summary>
    public static GameObject Template(string name, params Type[] components)
    {
        return SceneFiller.NewTemplate(name, components);
    }
}

/// <summary>
/// Runs a builder's fix-up in Awake, after the scene filler and before the other objects wake (it is made first):
/// e.g. clears a reference the scene file leaves empty (set later by the game) that the filler has filled.
/// </summary>
public class SceneHook : MonoBehaviour
{
    public System.Action onAwake;

    void Awake()
    {
        var a = onAwake;
        onAwake = null;
        a?.Invoke();
    }
}

/// <summary>
/// A click on a world object (ground, portal, cart) from the console goes to the game's input: the pointer moves to
/// the object's screen point and the mouse button is pressed there, as a person clicking the 3D view.
/// </summary>
public class WorldClick : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        UnityEngine.InputSystem.InputSimulator.Click(eventData.position);
    }
}
