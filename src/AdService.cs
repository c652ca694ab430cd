/*
 * Declares one class per ad network. Each exposes a static ListenForImpressions hook that takes a
 * callback, but every hook body is empty, so the callback is never stored or invoked.
 * GAAdMobIntegration has no members.
 */
using UnityEngine;

public class GAAdMobIntegration
{
}

public class GAAequusIntegration
{
    /// <summary>
    /// This is the only hook whose callback takes two strings.
    /// </summary>
    public static void ListenForImpressions(System.Action<string, string> callback)
    {
    }
}

public class GAFyberIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}

/// <summary>
/// This is the only integration that derives from MonoBehaviour, so it can be attached to a
/// GameObject.
/// </summary>
public class GAHyperBidIntegration : MonoBehaviour
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}

public class GAIronSourceIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}

public class GAMaxIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}

public class GAMopubIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}

public class GATopOnIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}
