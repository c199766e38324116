/*
 * Converts between editor text and typed values. The public Convert methods apply the shared rules
 * (empty input, IsNullable, IsRequired, an enum list) and hand the remaining work to protected
 * virtual hooks, which subclasses override for dates, times, names and text. Failures come back as
 * IoError objects rather than exceptions, so callers check the type of the result. The generic
 * subclass only records the target type in Type.
 */
using System.Linq;
using System.Globalization;

namespace CxControls
{
    public class IoValidator<T> : IoValidator
    {
        public IoValidator(bool isNullable)
            : base(isNullable)
        {
            Type = typeof(T);
        }

        public IoValidator()
            : base()
        {
            Type = typeof(T);
        }
    }

    public class IoValidator
    {
        public IoValidator(bool isNullable)
        {
            Help = null;
            Format = "";
            IsNullable = isNullable;
            IsRequired = false;
            IsEnumOnly = false;
            EnumList = null;
        }

        public IoValidator()
        {
            Help = null;
            Format = "";
            IsNullable = false;
            IsRequired = false;
            IsEnumOnly = false;
            EnumList = null;
        }


        public IoEnumList EnumList { get; set; }

        public string Format { get; set; }

        public string Help { get; set; }

        public bool IsEnumOnly { get; set; }

        /// <summary>
        /// Je-li true, je možné vkládat prázdnou hodnotu, a dovolen je i "" :)
        /// </summary>
        public bool IsNullable { get; set; }

        /// <summary>
        /// Je-li true, je zakázáno vkládat prázdnou hodnotu.
        /// Nebo jakýkoli prázdný údaj.
        /// </summary>
        public bool IsRequired { get; set; }

        public System.Type Type { get; protected set; }

        /// <summary>
        /// Lets a subclass rewrite the text while it is being typed, through the ref parameter. The
        /// base hook leaves the text alone and returns null.
        /// </summary>
        public object ConvertTextOnTheFly(ref string text
            , object value = null
            )
        {
            return _ConvertTextOnTheFly(ref text, value);
        }

        /// <summary>
        /// konverze hodnoty na text
        /// </summary>
        public string ConvertToText(object value, CultureInfo ci = null)
        {
            if (value == null)
                return "";
            // A matching enum item, compared with object.Equals, wins over the hook's formatting.
            if (EnumList != null)
            {
                foreach (IoEnumItem item in EnumList)
                    if (object.Equals(item.Value, value))
                        return item.Text;
            }
            return _ConvertToText(value, ci);
        }

        /// <summary>
        /// konverze textu na hodnotu
        /// </summary>
        public object ConvertToValue(string text, CultureInfo ci = null)
        {
            if (text == null)
                text = "";
            // IsNullable is checked first, so empty text yields null when both flags are set. With
            // neither flag set, empty text goes on to the enum check or the hook, and the base
            // hook returns it unchanged.
            if (text == "")
            {
                if (IsNullable == true)
                    return null;
                if (IsRequired == true)
                    return new IoError("Povinný údaj.");
            }
            //je definován seznam a povoleno pouzivat pouze tyto položky
            if (IsEnumOnly == true)
            {
                if (EnumList == null || EnumList.Count() == 0)
                    return new IoError("Prázdná kolekce seznamu.");
                // Matching is by exact display text, and the matching item's Value is returned.
                foreach (IoEnumItem e in EnumList)
                    if (e.Text == text)
                        return e.Value;
                return new IoError("Údaj není jednou z požadovaných položek seznamu.");
            }
            return _ConvertToValue(text, ci);
        }

        protected virtual object _ConvertTextOnTheFly(ref string text, object value = null)
        {
            return null;
        }

        protected virtual string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            return value.ToString();
        }

        protected virtual object _ConvertToValue(string text, System.Globalization.CultureInfo ci = null)
        {
            return text;
        }
    }
}
