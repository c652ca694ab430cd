// Stand-in for namespaces of the game vendor's Colyseus SDK wrapper that src/ imports but never uses: each needs one
// (internal) type so that `using X;` resolves.
namespace LucidSight.Runtime.ColyseusSDK
{
    internal static class NamespaceAnchor { }
}

namespace LucidSight.Runtime.ColyseusSDK.ChatRoomSpace
{
    internal static class NamespaceAnchor { }
}

namespace Lucidsight.ColyseusSDK.messages
{
    internal static class NamespaceAnchor { }
}
