// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace TaleWorlds.Core
{
    /// <summary>The fixed part of a face and body: its key, a string of hex digits.</summary>
    public struct StaticBodyProperties : IEquatable<StaticBodyProperties>
    {
        /// <summary>
        /// The game keeps this key as eight 64-bit parts, but this stub keeps the hex text as
        /// given, so two keys are equal only when their texts match after upper-casing.
        /// </summary>
        private readonly string _key;

        public StaticBodyProperties(string key)
        {
            _key = key?.ToUpperInvariant();
        }

        public string Key => _key ?? "";

        public bool Equals(StaticBodyProperties other) => Key == other.Key;

        public override bool Equals(object obj) => obj is StaticBodyProperties other && Equals(other);

        public override int GetHashCode() => Key.GetHashCode();

        public override string ToString() => Key;
    }

    /// <summary>The changing part of a body: age, weight and build.</summary>
    public struct DynamicBodyProperties : IEquatable<DynamicBodyProperties>
    {
        public float Age;
        public float Weight;
        public float Build;

        public DynamicBodyProperties(float age, float weight, float build)
        {
            Age = age;
            Weight = weight;
            Build = build;
        }

        public bool Equals(DynamicBodyProperties other) => Age == other.Age && Weight == other.Weight && Build == other.Build;

        public override bool Equals(object obj) => obj is DynamicBodyProperties other && Equals(other);

        public override int GetHashCode() => Age.GetHashCode() ^ Weight.GetHashCode() ^ Build.GetHashCode();
    }

    /// <summary>
    /// How a character's face and body look. Written as a face code:
    /// &lt;BodyProperties version='4' age='25' weight='0.5' build='0.5' key='00AF...' /&gt;.
    /// </summary>
    public struct BodyProperties : IEquatable<BodyProperties>
    {
        public static BodyProperties Default => default(BodyProperties);

        public DynamicBodyProperties DynamicProperties { get; }

        public StaticBodyProperties StaticProperties { get; }

        public float Age => DynamicProperties.Age;

        public float Weight => DynamicProperties.Weight;

        public float Build => DynamicProperties.Build;

        public BodyProperties(DynamicBodyProperties dynamicBodyProperties, StaticBodyProperties staticBodyProperties)
        {
            DynamicProperties = dynamicBodyProperties;
            StaticProperties = staticBodyProperties;
        }

        /// <summary>Reads a face code; false when it is no BodyProperties element with a hex key.</summary>
        public static bool FromString(string keyValue, out BodyProperties bodyProperties)
        {
            bodyProperties = Default;
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                return false;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(keyValue);
                XmlElement element = document.DocumentElement;
                string key = element.GetAttribute("key");
                // Any non-empty run of hex digits passes here, whatever its length, while the game
                // reads the key as a fixed number of parts.
                if (!element.Name.StartsWith("BodyProperties") || key.Length == 0 || !key.All(Uri.IsHexDigit))
                {
                    return false;
                }
                bodyProperties = new BodyProperties(
                    new DynamicBodyProperties(ReadFloat(element, "age"), ReadFloat(element, "weight"), ReadFloat(element, "build")),
                    new StaticBodyProperties(key));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static float ReadFloat(XmlElement element, string name)
        {
            string text = element.GetAttribute(name);
            return text.Length == 0 ? 0f : float.Parse(text, CultureInfo.InvariantCulture);
        }

        public bool Equals(BodyProperties other) => DynamicProperties.Equals(other.DynamicProperties) && StaticProperties.Equals(other.StaticProperties);

        public override bool Equals(object obj) => obj is BodyProperties other && Equals(other);

        public override int GetHashCode() => DynamicProperties.GetHashCode() ^ StaticProperties.GetHashCode();

        public static bool operator ==(BodyProperties a, BodyProperties b) => a.Equals(b);

        public static bool operator !=(BodyProperties a, BodyProperties b) => !a.Equals(b);

        /// <summary>The face code, which FromString reads back.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "<BodyProperties version='4' age='{0}' weight='{1}' build='{2}' key='{3}' />",
                Age, Weight, Build, StaticProperties.Key);
        }
    }
}
