// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Library
{
    public struct Color
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color(float red, float green, float blue, float alpha = 1f)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>A colour from its 0xAARRGGBB value.</summary>
        public static Color FromUint(uint color)
        {
            return new Color(((color >> 16) & 0xFF) / 255f, ((color >> 8) & 0xFF) / 255f, (color & 0xFF) / 255f, ((color >> 24) & 0xFF) / 255f);
        }

        /// <summary>The colour as its 0xAARRGGBB value.</summary>
        public uint ToUnsignedInteger()
        {
            return ((uint)(Alpha * 255f) << 24) | ((uint)(Red * 255f) << 16) | ((uint)(Green * 255f) << 8) | (uint)(Blue * 255f);
        }

        public override string ToString() => $"#{(int)(Red * 255):X2}{(int)(Green * 255):X2}{(int)(Blue * 255):X2}";
    }

    public static class Colors
    {
        public static readonly Color White = new Color(1f, 1f, 1f);
        public static readonly Color Black = new Color(0f, 0f, 0f);
        public static readonly Color Red = new Color(1f, 0f, 0f);
        public static readonly Color Green = new Color(0f, 1f, 0f);
        public static readonly Color Blue = new Color(0f, 0f, 1f);
        public static readonly Color Yellow = new Color(1f, 1f, 0f);
        public static readonly Color Magenta = new Color(1f, 0f, 1f);
        public static readonly Color Cyan = new Color(0f, 1f, 1f);
        public static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f);
    }
}
