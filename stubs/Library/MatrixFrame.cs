// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;

namespace TaleWorlds.Library
{
    /// <summary>An orientation: side (s), forward (f) and up (u) directions.</summary>
    public struct Mat3
    {
        public Vec3 s;
        public Vec3 f;
        public Vec3 u;

        public Mat3(Vec3 s, Vec3 f, Vec3 u)
        {
            this.s = s;
            this.f = f;
            this.u = u;
        }

        public static Mat3 Identity => new Mat3(new Vec3(1f), new Vec3(0f, 1f), new Vec3(0f, 0f, 1f));

        /// <summary>Keeps the forward direction and makes side and up square to it and to each other, all of length 1.</summary>
        public void Orthonormalize()
        {
            f = f.NormalizedCopy();
            s = Vec3.CrossProduct(f, u).NormalizedCopy();
            u = Vec3.CrossProduct(s, f);
        }

        /// <summary>Turns side and forward about the up direction by the angle (radians).</summary>
        public void RotateAboutUp(float a)
        {
            float cos = (float)Math.Cos(a);
            float sin = (float)Math.Sin(a);
            Vec3 side = s * cos + f * sin;
            f = f * cos - s * sin;
            s = side;
        }

        /// <summary>Keeps the forward direction on the ground, with up along Z and side square to both.</summary>
        public void OrthonormalizeAccordingToForwardAndKeepUpAsZAxis()
        {
            float length = (float)Math.Sqrt(f.x * f.x + f.y * f.y);
            f = length > 0f ? new Vec3(f.x / length, f.y / length) : new Vec3(0f, 1f);
            u = new Vec3(0f, 0f, 1f);
            s = new Vec3(f.y, -f.x);
        }
    }

    /// <summary>A position (origin) with an orientation (rotation).</summary>
    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }
    }
}
