/*
 * Wraps another XmlWriter and forwards every call, first stripping characters that XML 1.0 does
 * not allow from text, CDATA, comments, processing-instruction bodies and raw output. Attribute
 * values go through the same filter, because they arrive as WriteString calls between
 * WriteStartAttribute and WriteEndAttribute. Names, whitespace, doctype parts and base64 data are
 * forwarded unchanged.
 */
using System;
using System.Text;
using System.Xml;

namespace EBooking
{
    /// <summary>
    /// XmlWriter, který předává vše vnitřnímu writeru, ale z textu vynechá znaky neplatné dle XML 1.0
    /// (cizí znaky z eServices / G2, které by jinak zápis nebo následné načtení dokumentu shodily).
    /// </summary>
    public class XmlCheckCharactersWriterProxy : XmlWriter
    {
        /// <summary>
        /// Receives every forwarded call; the proxy keeps no other state, so WriteState and
        /// Settings report the wrapped writer's values.
        /// </summary>
        private readonly XmlWriter inner;

        public XmlCheckCharactersWriterProxy(XmlWriter inner)
        {
            this.inner = inner;
        }

        /// <summary>Vrátí text bez znaků neplatných v XML 1.0 (platné páry surrogate zůstanou).</summary>
        public static string RemoveInvalidChars(string text)
        {
            // Null or empty input comes back as the same reference, so null is never turned into
            // an empty string.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Created only at the first invalid character; a string with none comes back as the
            // original instance, with no copy made.
            StringBuilder sb = null;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool valid;
                // A high surrogate followed by a low one forms a valid pair, so both chars are
                // kept and the index skips the low one. A lone surrogate fails IsXmlChar and is
                // dropped.
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    if (sb != null)
                    {
                        sb.Append(c).Append(text[i + 1]);
                    }
                    i++;
                    continue;
                }
                valid = XmlConvert.IsXmlChar(c);
                if (!valid && sb == null)
                {
                    sb = new StringBuilder(text.Length);
                    sb.Append(text, 0, i);
                }
                else if (valid && sb != null)
                {
                    sb.Append(c);
                }
            }
            return sb == null ? text : sb.ToString();
        }

        public override WriteState WriteState => inner.WriteState;
        public override XmlWriterSettings Settings => inner.Settings;
        public override string XmlLang => inner.XmlLang;
        public override XmlSpace XmlSpace => inner.XmlSpace;

        public override void Flush() => inner.Flush();
        public override string LookupPrefix(string ns) => inner.LookupPrefix(ns);
        public override void WriteBase64(byte[] buffer, int index, int count) => inner.WriteBase64(buffer, index, count);
        public override void WriteCData(string text) => inner.WriteCData(RemoveInvalidChars(text));
        /// <summary>
        /// An invalid character is dropped silently instead of being written as a character
        /// reference.
        /// </summary>
        public override void WriteCharEntity(char ch)
        {
            if (XmlConvert.IsXmlChar(ch))
            {
                inner.WriteCharEntity(ch);
            }
        }
        /// <summary>
        /// Routed through WriteString, so text from a char buffer is filtered in the same way.
        /// </summary>
        public override void WriteChars(char[] buffer, int index, int count) => WriteString(new string(buffer, index, count));
        public override void WriteComment(string text) => inner.WriteComment(RemoveInvalidChars(text));
        public override void WriteDocType(string name, string pubid, string sysid, string subset) => inner.WriteDocType(name, pubid, sysid, subset);
        public override void WriteEndAttribute() => inner.WriteEndAttribute();
        public override void WriteEndDocument() => inner.WriteEndDocument();
        public override void WriteEndElement() => inner.WriteEndElement();
        public override void WriteEntityRef(string name) => inner.WriteEntityRef(name);
        public override void WriteFullEndElement() => inner.WriteFullEndElement();
        public override void WriteProcessingInstruction(string name, string text) => inner.WriteProcessingInstruction(name, RemoveInvalidChars(text));
        public override void WriteRaw(char[] buffer, int index, int count) => WriteRaw(new string(buffer, index, count));
        public override void WriteRaw(string data) => inner.WriteRaw(RemoveInvalidChars(data));
        public override void WriteStartAttribute(string prefix, string localName, string ns) => inner.WriteStartAttribute(prefix, localName, ns);
        public override void WriteStartDocument() => inner.WriteStartDocument();
        public override void WriteStartDocument(bool standalone) => inner.WriteStartDocument(standalone);
        public override void WriteStartElement(string prefix, string localName, string ns) => inner.WriteStartElement(prefix, localName, ns);
        public override void WriteString(string text) => inner.WriteString(RemoveInvalidChars(text));
        public override void WriteSurrogateCharEntity(char lowChar, char highChar) => inner.WriteSurrogateCharEntity(lowChar, highChar);
        public override void WriteWhitespace(string ws) => inner.WriteWhitespace(ws);

        /// <summary>
        /// Only flushes the wrapped writer; it is neither closed nor disposed here, so its owner
        /// stays responsible for it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
