// Stand-in for libraries that src/ imports but never uses: each namespace gets one internal type so that
// `using X;` resolves (an empty namespace declaration alone does not).

namespace Cysharp.Threading.Tasks
{
    internal static class NamespaceAnchor { }
}

namespace DG.Tweening
{
    internal static class NamespaceAnchor { }
}

namespace Cinemachine
{
    internal static class NamespaceAnchor { }
}

namespace NaughtyAttributes
{
    internal static class NamespaceAnchor { }
}

namespace I2.Loc
{
    internal static class NamespaceAnchor { }
}

namespace Coffee.UIExtensions
{
    internal static class NamespaceAnchor { }
}

namespace DamageNumbersPro
{
    internal static class NamespaceAnchor { }
}

namespace Malee.List
{
    internal static class NamespaceAnchor { }
}

namespace Pixelplacement
{
    internal static class NamespaceAnchor { }
}

namespace SimpleWebBrowser
{
    internal static class NamespaceAnchor { }
}

namespace Phantom
{
    internal static class NamespaceAnchor { }
}

namespace JetBrains.Annotations
{
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceAnchor { }
}
