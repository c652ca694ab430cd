// Stand-in for the Unity engine's UnityEngine.Resources (no Resources folders are built in): FindObjectsOfTypeAll
// lists the live objects of a type (inactive ones and ScriptableObjects included); UnloadUnusedAssets has nothing
// to unload and completes on the next frame.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.FindObjectsOfType(type, true);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new NextFrameOperation();
            EngineLoop.Post(op.Finish);
            return op;
        }

        sealed class NextFrameOperation : AsyncOperation
        {
            public void Finish() { MarkDone(); }
        }
    }
}
