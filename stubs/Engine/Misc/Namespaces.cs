// Stand-in for the Unity namespaces UnityEngine.Playables, UnityEngine.SocialPlatforms and UnityEditor, which
// src imports without using: each holds one small real type of that namespace so that the using directive resolves.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }
}

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute { }
}
