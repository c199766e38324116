/*
 * A generic designer converter for properties that name a class derived from T. The property grid
 * keeps and shows the name as a string, and GetStandardValues lists every loaded non-generic,
 * instantiable subtype of T. CreateObject later turns such a name into an instance. Listed names are short for
 * this namespace and full otherwise, the same form CreateObject accepts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CxControls
{
    public class IoXxxxTypeConverter<T> : TypeConverter where T : class
    {
        public IoXxxxTypeConverter()
        {
        }

        /// <summary>
        /// vytvoří instnaci názvu předaného v parametru - typu string
        /// název může mít tvar [jmenný prostor.]název objektu
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T CreateObject(string name)
        {
            if (name == null) return null;
            if (name == "") return null;
            string nsp = typeof(IoXxxxTypeConverter<T>).Namespace; //jmenný prostor: "CxControls"
            // A name without a dot gets this namespace prepended, so "IoPicker_Enum" becomes
            // "CxControls.IoPicker_Enum". Without an assembly qualifier, Type.GetType finds types
            // only in this assembly or mscorlib, so the other loaded assemblies are searched too.
            // An unknown name yields null, on which
            // Activator.CreateInstance throws. The type needs a public parameterless constructor.
            if (name.Split('.').Count() == 1) name = nsp + "." + name;
            Type t = System.Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            return (T)Activator.CreateInstance(t);
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type stype)
        {
            if (stype == typeof(string)) return true;
            else return base.CanConvertFrom(context, stype);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type dtype)
        {
            if (dtype == typeof(string)) return true;
            else return base.CanConvertTo(context, dtype);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // No conversion to T happens here: the name stays a string, and null becomes an empty
            // string.
            if (value == null) return "";
            if (value is string) return (string)value;
            else return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type dtype)
        {
            if (dtype == typeof(string))
            {
                if (value == null) return "";
                return value.ToString();
            }
            else return base.ConvertTo(context, culture, value, dtype);
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> list = new List<string>();
            var type = typeof(T);
            string nsp = typeof(IoXxxxTypeConverter<T>).Namespace; //jmenný prostor: "CxControls"

            //vyhledání ve všech načtených assembly
            foreach (var assemb in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assemb.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException) { continue; }
                foreach (var item in types)
                {
                    // Keeps only strict subtypes of T from every loaded assembly, excluding T
                    // itself, generic types and types that cannot be instantiated.
                    if (type.IsAssignableFrom(item) && (type != item) && (!item.IsGenericType)
                        && !item.IsAbstract && (item.IsValueType || item.GetConstructor(Type.EmptyTypes) != null))
                    {
                        // Uses short names for this namespace and full names otherwise, which
                        // matches how CreateObject adds the namespace back.
                        if (nsp == item.Namespace) list.Add(item.Name);
                        else list.Add(item.FullName);
                    }
                }
            }
            return new TypeConverter.StandardValuesCollection(list);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
