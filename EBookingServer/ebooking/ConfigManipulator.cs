/*
 * Keeps a configuration XML document rooted at config and merges new per-user settings into it.
 * UpdateConfig finds or creates the user element with the given id. It clears that user's entries
 * for the current computer and copies in the matching entries from the incoming config. It then
 * replaces the global element. ConfigXml serializes the root's content under a fresh config
 * element without an XML declaration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace EBooking
{
    public class ConfigManipulator
    {
        public ConfigManipulator(String xml)
        {
            doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            if (xml != null)
            {
                doc.LoadXml(xml.ToString());
            }
            else
            {
                // Without input the document starts as an empty config root, so Element and the
                // XPath lookups below still have a root.
                doc.AppendChild(doc.CreateElement("config"));
            }
        }
        public String ConfigXml 
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter xw = XmlWriter.Create(sb, settings))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement("config");
                    // Only the stored root's children are written, so the output root is named
                    // config whatever the loaded root was called.
                    Element.WriteContentTo(xw);
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                    xw.Flush();
                }
                return sb.ToString();
            }
         }
        public XmlElement Element
        {
            get { return doc.DocumentElement; }
        }

        /// <summary>
        /// Updatuje konfiguraci a odstraní starou konfigurace, pokud existuje.
        /// </summary>
        /// <param name="config">Nová konfigurace v uzlu /config.</param>
        /// <param name="userId">Uživatel, jehož konfigurace má být updatována.</param>
        public void UpdateConfig(XmlElement config, String userId, String computerName)
        {
            // Absolute path: it only matches when the document root is named config, e.g.
            // /config/user[@id="42"].
            String xpath = String.Format("/config/user[@id=\"{0}\"]", userId);
            XmlElement configE = doc.DocumentElement.SelectSingleNode(xpath) as XmlElement;
            if (configE != null)
            {
                // Old entries are purged before the insert so re-imported entries are not
                // duplicated; machine elements for other computers stay.
                purgeOldConfig(computerName, configE);
            }
            else
            {
                XmlElement id = this.doc.CreateElement("user");
                id.SetAttribute("id", userId);
                configE = this.doc.DocumentElement.AppendChild(id) as XmlElement;
            }
            insertNewConfig(config, userId, computerName, configE);

            // The global element is replaced as a whole: it is removed even when the incoming
            // config has no global child.
            XmlElement oldGlobal = doc.DocumentElement.SelectSingleNode("/config/global") as XmlElement;

            if (oldGlobal != null)
            {
                doc.DocumentElement.RemoveChild(oldGlobal);
            }

            // Relative path, so only a global element directly under the passed element counts;
            // ImportNode is needed because it belongs to another document.
            XmlElement newGlobal = config.SelectSingleNode("global") as XmlElement;
            if (newGlobal != null)
            {
                doc.DocumentElement.AppendChild(doc.ImportNode(newGlobal, true));
            }
        }

        /// <summary>
        /// Deep-copies into userE every child element of config's matching user, except machine
        /// elements named for other computers. Example: with computerName PC1 and children pref,
        /// machine name=PC1 and machine name=PC2, the first two are copied. With no matching user,
        /// an empty user element is appended to config itself and userE gets nothing.
        /// </summary>
        internal static void insertNewConfig(XmlElement config, String userId, String computerName, XmlElement userE)
        {
            XmlElement configE = config.SelectSingleNode(String.Format("user[@id=\"{0}\"]", userId)) as XmlElement;

            if (configE != null)
            {
                foreach (var childNode in configE.ChildNodes)
                {
                    XmlElement child = childNode as XmlElement;
                    if (child != null)
                    {
                        if (!child.Name.Equals("machine") || (child.Name.Equals("machine") && String.Equals(computerName, child.GetAttribute("name"))))
                        {
                            
                            userE.AppendChild(userE.OwnerDocument.ImportNode(child, true));
                        }
                    }
                }

            }
            else
            {
                XmlElement id = config.OwnerDocument.CreateElement("user");
                id.SetAttribute("id", userId);
                userE = config.AppendChild(id) as XmlElement;
            }
        }

        /// <summary>
        /// Uses the same selection rule as insertNewConfig, so machine elements of other computers
        /// survive while all other child elements go.
        /// </summary>
        internal static void purgeOldConfig(String computerName, XmlElement userE)
        {
            // Children are collected first and removed afterwards because removing from the live
            // ChildNodes list during the foreach could skip nodes.
            Queue<XmlElement> childrenToRemove = new Queue<XmlElement>();
            foreach (var childNode in userE.ChildNodes)
            {
                XmlElement child = childNode as XmlElement;
                if (child != null)
                {
                    if (!child.Name.Equals("machine") || (child.Name.Equals("machine") && String.Equals(computerName, child.GetAttribute("name"))))
                    {
                        childrenToRemove.Enqueue(child);
                    }
                }
            }
            foreach (var child in childrenToRemove)
            {
                userE.RemoveChild(child);
            }
        }
        /// <summary>
        /// Shared by all members; the root is loaded or created once in the constructor.
        /// </summary>
        private XmlDocument doc;
    }
}
