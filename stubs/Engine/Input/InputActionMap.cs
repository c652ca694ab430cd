// Stand-in for Unity's Input System UnityEngine.InputSystem.InputActionMap and InputActionAsset: named groups of
// actions, found by name ("Action" or "Map/Action"), disabled together; assets are built in code
// (InputActionSetupExtensions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// This stub's map has no Enable method, unlike Unity's InputActionMap. Actions here are
    /// switched on one by one.
    /// </summary>
    public sealed class InputActionMap : IEnumerable<InputAction>, IDisposable
    {
        private string m_Name;
        internal readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            m_Name = name;
            id = Guid.NewGuid();
        }

        public string name => m_Name;
        public Guid id { get; internal set; }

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

    /// <summary>
    /// This stub's asset has no Enable method, unlike Unity's InputActionAsset, and it offers only
    /// Disable over all its maps.
    /// </summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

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

        public void Disable()
        {
            foreach (var map in m_ActionMaps.ToArray())
                map.Disable();
        }

        internal InputActionMap AddActionMapInternal(InputActionMap map)
        {
            if (FindActionMap(map.name) != null)
                throw new InvalidOperationException("Asset already has an action map named '" + map.name + "'");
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
    }
}
