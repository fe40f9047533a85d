/*
 * Extension methods that read and write instance fields and properties by name through reflection.
 * ADConfig uses them to reach a weapon's _weaponList and its stat properties.
 */
using System.Reflection;

namespace ArmsDealer 
{
    public static class Reflector 
    {
        /// <summary>
        /// The field helpers see only non-public fields, while the property helpers also see public
        /// ones; an unknown name throws NullReferenceException.
        /// </summary>
        public static void SetPrivateField(this object instance, string fieldname, object value) 
        {
            const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;
            instance.GetType().GetField(fieldname, FLAGS).SetValue(instance, value);
        }

        public static void SetPrivateProperty(this object instance, string propertyname, object value) 
        {
            const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            instance.GetType().GetProperty(propertyname, FLAGS).SetValue(instance, value, null);
        }

        /// <summary>
        /// The cast unboxes exactly, so T must match the member's runtime type, such as int for an
        /// int field.
        /// </summary>
        public static T GetPrivateField<T>(this object instance, string fieldname) 
        {
            const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;
            return (T)instance.GetType().GetField(fieldname, FLAGS).GetValue(instance);
        }

        public static T GetPrivateProperty<T>(this object instance, string propertyname) 
        {
      	      const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (T)instance.GetType().GetProperty(propertyname, FLAGS).GetValue(instance, null);
        }

    }
}
