/*
 * Applies the generic name converter to IoPicker and its subclass names.
 */
namespace CxControls
{
    public class IoPickerTypeConverter : IoXxxxTypeConverter<IoPicker>
    {
        public IoPickerTypeConverter()
        {
        }
    }
}
