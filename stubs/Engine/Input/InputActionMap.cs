// Stand-in for Unity's Input System UnityEngine.InputSystem.InputActionMap and InputActionAsset: named groups of
// actions, found by name ("Action" or "Map/Action"), enabled and disabled together; assets can be read from the
// engine's .inputactions JSON (FromJson) or built in code (InputActionSetupExtensions).
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IEnumerable<InputAction>, IDisposable
    {
        private string m_Name;
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;

        public InputActionMap(string name = null)
        {
            m_Name = name;
            id = Guid.NewGuid();
        }

        public string name => m_Name;
        public Guid id { get; internal set; }
        public InputActionAsset asset => m_Asset;
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());

        public ReadOnlyArray<InputBinding> bindings
        {
            get
            {
                var list = new List<InputBinding>();
                foreach (var action in m_Actions)
                    list.AddRange(action.m_Bindings);
                return new ReadOnlyArray<InputBinding>(list.ToArray());
            }
        }

        public bool enabled
        {
            get
            {
                foreach (var action in m_Actions)
                    if (action.enabled)
                        return true;
                return false;
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId != null)
            {
                foreach (var action in m_Actions)
                {
                    if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) ||
                        action.id.ToString() == actionNameOrId.Trim('{', '}'))
                        return action;
                }
            }
            if (throwIfNotFound)
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + m_Name + "'", nameof(actionNameOrId));
            return null;
        }

        public bool Contains(InputAction action) => action != null && m_Actions.Contains(action);

        public void Enable()
        {
            foreach (var action in m_Actions.ToArray())
                action.Enable();
        }

        public void Disable()
        {
            foreach (var action in m_Actions.ToArray())
                action.Disable();
        }

        public void Dispose()
        {
            Disable();
        }

        internal InputAction AddActionInternal(InputAction action)
        {
            if (FindAction(action.name) != null)
                throw new InvalidOperationException("Map '" + m_Name + "' already has an action named '" + action.name + "'");
            action.m_ActionMap = this;
            m_Actions.Add(action);
            return action;
        }

        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // The key in saved binding overrides is map + action + index, so the map prints as its name.
        public override string ToString() => m_Name ?? "<Unnamed Action Map>";
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());

        public bool enabled
        {
            get
            {
                foreach (var map in m_ActionMaps)
                    if (map.enabled)
                        return true;
                return false;
            }
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId != null)
            {
                foreach (var map in m_ActionMaps)
                {
                    if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) ||
                        map.id.ToString() == nameOrId.Trim('{', '}'))
                        return map;
                }
            }
            if (throwIfNotFound)
                throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'", nameof(nameOrId));
            return null;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            if (!string.IsNullOrEmpty(actionNameOrId))
            {
                var slash = actionNameOrId.IndexOf('/');
                if (slash > 0)
                {
                    var map = FindActionMap(actionNameOrId.Substring(0, slash));
                    found = map?.FindAction(actionNameOrId.Substring(slash + 1));
                }
                if (found == null)
                {
                    foreach (var map in m_ActionMaps)
                    {
                        found = map.FindAction(actionNameOrId);
                        if (found != null)
                            break;
                    }
                }
            }
            if (found == null && throwIfNotFound)
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'", nameof(actionNameOrId));
            return found;
        }

        public bool Contains(InputAction action)
        {
            foreach (var map in m_ActionMaps)
                if (map.Contains(action))
                    return true;
            return false;
        }

        public void Enable()
        {
            foreach (var map in m_ActionMaps.ToArray())
                map.Enable();
        }

        public void Disable()
        {
            foreach (var map in m_ActionMaps.ToArray())
                map.Disable();
        }

        internal InputActionMap AddActionMapInternal(InputActionMap map)
        {
            if (FindActionMap(map.name) != null)
                throw new InvalidOperationException("Asset already has an action map named '" + map.name + "'");
            map.m_Asset = this;
            m_ActionMaps.Add(map);
            return map;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (var map in m_ActionMaps)
                foreach (var action in map.m_Actions)
                    yield return action;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Reads the engine's .inputactions JSON: {"name", "maps":[{"name","actions":[...],"bindings":[...]}]}.</summary>
        public static InputActionAsset FromJson(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? string.Empty;
            var maps = root["maps"] as JArray;
            if (maps == null)
                return asset;
            foreach (var mapToken in maps)
            {
                var map = new InputActionMap((string)mapToken["name"]);
                if (Guid.TryParse((string)mapToken["id"] ?? string.Empty, out var mapId))
                    map.id = mapId;
                asset.AddActionMapInternal(map);
                if (mapToken["actions"] is JArray actionTokens)
                {
                    foreach (var actionToken in actionTokens)
                    {
                        var typeText = (string)actionToken["type"];
                        var actionType = InputActionType.Value;
                        if (!string.IsNullOrEmpty(typeText))
                            Enum.TryParse(typeText, true, out actionType);
                        var action = new InputAction((string)actionToken["name"], actionType,
                            interactions: NullIfEmpty((string)actionToken["interactions"]),
                            processors: NullIfEmpty((string)actionToken["processors"]),
                            expectedControlType: NullIfEmpty((string)actionToken["expectedControlType"]));
                        if (Guid.TryParse((string)actionToken["id"] ?? string.Empty, out var actionId))
                            action.id = actionId;
                        map.AddActionInternal(action);
                    }
                }
                if (mapToken["bindings"] is JArray bindingTokens)
                {
                    foreach (var bindingToken in bindingTokens)
                    {
                        var actionName = (string)bindingToken["action"];
                        var action = map.FindAction(actionName) ?? asset.FindAction(actionName);
                        if (action == null)
                            continue;
                        var binding = new InputBinding((string)bindingToken["path"], action.name,
                            NullIfEmpty((string)bindingToken["groups"]), NullIfEmpty((string)bindingToken["processors"]),
                            NullIfEmpty((string)bindingToken["interactions"]), (string)bindingToken["name"] ?? string.Empty);
                        binding.isComposite = (bool?)bindingToken["isComposite"] ?? false;
                        binding.isPartOfComposite = (bool?)bindingToken["isPartOfComposite"] ?? false;
                        if (Guid.TryParse((string)bindingToken["id"] ?? string.Empty, out var bindingId))
                            binding.id = bindingId;
                        action.m_Bindings.Add(binding);
                    }
                }
            }
            return asset;
        }

        private static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;
    }
}
