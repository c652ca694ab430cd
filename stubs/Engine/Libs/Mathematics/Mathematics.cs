// Stand-in for Unity.Mathematics: the int2 pair used as serialized bounds (src/CharacterType.cs) and quaternion.identity
// passed where a UnityEngine.Quaternion is expected (src/ZeeVfxSystem.cs).
using System;

#pragma warning disable CS8981 // lower-case type names, as the library names them

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(int2 other) { return x == other.x && y == other.y; }
        public override bool Equals(object obj) { return obj is int2 other && Equals(other); }
        /// <summary>
        /// This stub hashes as x * 397 ^ y, while Unity.Mathematics hashes an int2 through
        /// math.hash, so hash values differ from the library's.
        /// </summary>
        public override int GetHashCode() { return x * 397 ^ y; }
        public override string ToString() { return "int2(" + x + ", " + y + ")"; }
    }

    [Serializable]
    public struct quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public static implicit operator UnityEngine.Quaternion(quaternion q)
        {
            return new UnityEngine.Quaternion(q.x, q.y, q.z, q.w);
        }
    }
}
