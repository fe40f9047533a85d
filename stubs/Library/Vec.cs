// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;

namespace TaleWorlds.Library
{
    /// <summary>A point or direction on the ground plane.</summary>
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float Length => (float)Math.Sqrt(x * x + y * y);

        public float Distance(Vec2 v) => (this - v).Length;

        /// <summary>The same direction with length 1 (a zero vector stays zero).</summary>
        public Vec2 Normalized() => Length > 0f ? new Vec2(x / Length, y / Length) : this;

        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.x - b.x, a.y - b.y);

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.x + b.x, a.y + b.y);
    }

    /// <summary>A point or direction in the world; z is up.</summary>
    public struct Vec3
    {
        public float x;
        public float y;
        public float z;

        /// <summary>The engine's fourth component (w) is not kept.</summary>
        public Vec3(float x = 0f, float y = 0f, float z = 0f, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float X => x;

        public float Y => y;

        public float Z => z;

        public static Vec3 Forward => new Vec3(0f, 1f);

        public static Vec3 Side => new Vec3(1f);

        public static Vec3 Up => new Vec3(0f, 0f, 1f);

        public Vec2 AsVec2 => new Vec2(x, y);

        public float Length => (float)Math.Sqrt(x * x + y * y + z * z);

        public float Distance(Vec3 v) => (this - v).Length;

        /// <summary>The same direction with length 1 (a zero vector stays zero).</summary>
        public Vec3 NormalizedCopy() => Length > 0f ? this * (1f / Length) : this;

        public static Vec3 CrossProduct(Vec3 a, Vec3 b) => new Vec3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vec3 operator -(Vec3 v) => new Vec3(-v.x, -v.y, -v.z);

        public static Vec3 operator *(Vec3 v, float f) => new Vec3(v.x * f, v.y * f, v.z * f);
    }
}
