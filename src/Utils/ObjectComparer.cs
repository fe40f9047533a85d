/*
 * Lists each readable public instance property whose values differ between two objects, as name,
 * first value and second value. A null on either side gives an empty list.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ArmsDealer.Utils
{
    public static class ObjectComparer
    {
        public static List<(string, object, object)> CompareObjects<T>(T obj1, T obj2)
        {
            var differences = new List<(string, object, object)>();

            if (obj1 == null || obj2 == null)
            {
                return new List<(string, object, object)>();
            }

            // Uses the declared type T, not the runtime type, so properties found only on a
            // subclass are skipped. An indexed property would make GetValue throw.
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo property in properties)
            {
                if (property.CanRead)
                {
                    object value1 = property.GetValue(obj1);
                    object value2 = property.GetValue(obj2);

                    if (!Equals(value1, value2))
                    {
                        differences.Add((property.Name, value1, value2));
                    }
                }
            }

            return differences;
        }
    }
}
