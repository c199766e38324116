/*
 * Deep-copies objects, or renders them as text, by running them through DataContractSerializer as
 * XML, so a clone keeps only the members the data contract serializes. The public extension
 * methods only forward to two private helpers, which build the serializer from the object's
 * runtime type.
 */
using System.Text;
using System.Xml;
using System.IO;

using System.Runtime.Serialization;

namespace EbookingContract
{
    public static class ExtensionMethods
    {
        public static cz.valvivex.com.EBooking.Appointment CloneUsingDataContractSerializer(this cz.valvivex.com.EBooking.Appointment obj)
        {
            return cloneUsingDataContractSerializer<cz.valvivex.com.EBooking.Appointment>(obj);
        }

        public static T CloneUsingDataContractSerializer<T>(this T obj) where T : class
        {
            return cloneUsingDataContractSerializer<T>(obj);
        }

        public static string ToStringUsingDataContractSerializer<T>(this T obj) where T : class
        {
            return toStringUsingDataContractSerializer<T>(obj);
        }

        private static T cloneUsingDataContractSerializer<T>(T obj) where T : class
        {
            // Uses the runtime type rather than T, so a derived instance is written and read back
            // as itself; a null obj throws NullReferenceException here.
            DataContractSerializer ser = new DataContractSerializer(obj.GetType());

            T retval;



            using (MemoryStream ms = new MemoryStream())
            {
                // CloseOutput false keeps the MemoryStream open after the writer is disposed, so
                // the stream can be rewound and read below.
                using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { CloseOutput = false }))
                {
                    ser.WriteObject(writer, obj);
                    writer.Flush();
                    
                }
                ms.Seek(0, SeekOrigin.Begin);
                using (XmlReader reader = XmlReader.Create(ms, new XmlReaderSettings { CloseInput = false }))
                {
                    // The as cast yields null instead of throwing when the result is not a T.
                    retval = ser.ReadObject(reader) as T;
                }
            }
            return retval;
        }

        private static string toStringUsingDataContractSerializer<T>(T obj) where T : class
        {
            DataContractSerializer ser = new DataContractSerializer(obj.GetType());

            StringBuilder sb = new StringBuilder();

           

            // Without the XML declaration, the returned string starts directly at the root
            // element.
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { CloseOutput = false, OmitXmlDeclaration=true }))
                {
                    ser.WriteObject(writer, obj);
                    writer.Flush();

                }
            return sb.ToString();
            }
    }
}
