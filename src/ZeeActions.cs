using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions: one map, "ZeeActionMap", built in code with its default keyboard,
/// mouse and touch bindings. Saved overrides are applied on top by InputHandler.
/// </summary>
public class ZeeActions
{
    public const string MapName = "ZeeActionMap";

    public InputActionAsset asset { get; }

    public ZeeActionMapActions ZeeActionMap { get; }

    public ZeeActions()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "ZeeActions";

        var map = asset.AddActionMap(MapName);
        ZeeActionMap = new ZeeActionMapActions();

        // Hold to walk towards the pointer (mouse movement mode); rebindable in the settings.
        ZeeActionMap.MouseMovement = map.AddAction("MouseMovement", InputActionType.Button, null, null, null, null, "Button");
        ZeeActionMap.MouseMovement.AddBinding("<Mouse>/leftButton");
        ZeeActionMap.MouseMovement.AddBinding("<Touchscreen>/primaryTouch/press");

        // W/A/S/D as one Vector2 (keyboard movement mode). Binding 0 is the composite, 1..4 its
        // parts; the part names feed the rebind prompts ("press_up", ...).
        ZeeActionMap.KeyboardMovement = map.AddAction("KeyboardMovement", InputActionType.Value, null, null, null, null, "Vector2");
        ZeeActionMap.KeyboardMovement.AddCompositeBinding("2DVector")
            .With("up", "<Keyboard>/w")
            .With("down", "<Keyboard>/s")
            .With("left", "<Keyboard>/a")
            .With("right", "<Keyboard>/d");

        // A click or tap on the world or on a text link.
        ZeeActionMap.WorldClick = map.AddAction("WorldClick", InputActionType.Button, null, null, null, null, "Button");
        ZeeActionMap.WorldClick.AddBinding("<Mouse>/leftButton");
        ZeeActionMap.WorldClick.AddBinding("<Touchscreen>/primaryTouch/tap");

        // Camera zoom.
        ZeeActionMap.MouseScrollAction = map.AddAction("MouseScrollAction", InputActionType.Value, null, null, null, null, "Vector2");
        ZeeActionMap.MouseScrollAction.AddBinding("<Mouse>/scroll");

        // Pinch zoom: both finger positions and the second finger's contact.
        ZeeActionMap.PrimaryFingerPosition = map.AddAction("PrimaryFingerPosition", InputActionType.Value, null, null, null, null, "Vector2");
        ZeeActionMap.PrimaryFingerPosition.AddBinding("<Touchscreen>/touch0/position");

        ZeeActionMap.SecondaryFingerPosition = map.AddAction("SecondaryFingerPosition", InputActionType.Value, null, null, null, null, "Vector2");
        ZeeActionMap.SecondaryFingerPosition.AddBinding("<Touchscreen>/touch1/position");

        ZeeActionMap.SecondaryTouchContant = map.AddAction("SecondaryTouchContant", InputActionType.Button, null, null, null, null, "Button");
        ZeeActionMap.SecondaryTouchContant.AddBinding("<Touchscreen>/touch1/press");
    }

    /// <summary>
    /// Disables every action of the set.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    /// <summary>
    /// The actions of ZeeActionMap by name.
    /// </summary>
    public class ZeeActionMapActions
    {
        public InputAction MouseMovement { get; internal set; }
        public InputAction KeyboardMovement { get; internal set; }
        public InputAction WorldClick { get; internal set; }
        public InputAction MouseScrollAction { get; internal set; }
        public InputAction PrimaryFingerPosition { get; internal set; }
        public InputAction SecondaryFingerPosition { get; internal set; }
        public InputAction SecondaryTouchContant { get; internal set; }
    }
}
