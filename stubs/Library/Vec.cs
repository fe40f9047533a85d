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

        public Vec3(float x = 0f, float y = 0f, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vec2 AsVec2 => new Vec2(x, y);
    }
}
