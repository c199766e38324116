/*
 * A designer converter that turns a type name, typed or picked in the property grid, into a Type,
 * and a Type back into its name. GetStandardValues offers the fixed list in _values. ConvertFrom
 * tries that list first, then Type.GetType, then every loaded assembly.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace CxControls
{
    public class CxTextBoxValueTypeConverter : TypeConverter
    {
        /// <summary>
        /// The fixed set of types offered as standard values; ConvertFrom matches these first, by
        /// short name and case-sensitively.
        /// </summary>
        Type[] _values;

        public CxTextBoxValueTypeConverter()
        {
            _values = new Type[]
            {
                typeof(Object),
                typeof(Boolean),
                typeof(Int32),
                typeof(Decimal),
                typeof(String),
                typeof(DateTime),
                typeof(TimeSpan),
                typeof(System.Windows.Media.Color),
                typeof(Enum),
            };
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

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null) return null;
            if (value is string)
            {
                // A null or empty name maps to no type instead of raising an error.
                if ((string)value == "") return null;

                //vyhledání hodnoty v list
                string name = (string)value;
                // "Decimal" or "Color" match here by short name and give System.Decimal or
                // System.Windows.Media.Color.
                Type result = _values.Where(t => t.Name == name).FirstOrDefault();
                if (result != null) return result;

                //pokus o taxaci názvu
                result = Type.GetType(name);
                // Without an assembly qualifier, Type.GetType resolves only names in this assembly
                // or mscorlib. So "System.Windows.Media.Color", the text ConvertTo produces for
                // Color, fails here and is found by the scan of loaded assemblies below. An
                // unknown name returns null.
                if (result != null) return result;

                //pokus o dohledání reflexí ve všech načtených assembly
                var enumType = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetType(name) != null).FirstOrDefault();
                if (enumType != null)  return enumType.GetType(name);
                return null;
            }
            else
                return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type dtype)
        {
            if (dtype == typeof(string))
            {
                if (value == null) return "";
                // For a Type, ToString gives the full name, such as "System.Decimal", which
                // ConvertFrom resolves again through Type.GetType.
                return value.ToString();
            }
            else
                return base.ConvertTo(context, culture, value, dtype);
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(_values);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
