/*
 * Converts an XML element to JSON text with Json.NET after cleaning a copy of it. CDATA sections,
 * entity references and comments are removed recursively. The copy is then rewritten through
 * XmlCheckCharactersWriterProxy and reloaded into a fresh XmlDocument, and that document's root is
 * serialized.
 */
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using valvivex.lib.service;
using EBooking;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class JsonTools
	{
		/// <summary>
		/// Produces unformatted JSON and leaves the root element out of it.
		/// </summary>
		public static string SafeSerializeXmlNode(XmlElement element)
		{
			return JsonConvert.SerializeXmlNode(normalizeUnsupportedNodes(element), Newtonsoft.Json.Formatting.None, true);
		}

		public static string SafeSerializeXmlNode(XmlElement element, Newtonsoft.Json.Formatting formatting,
												  bool omitRootObject)
		{
			return JsonConvert.SerializeXmlNode(normalizeUnsupportedNodes(element), formatting, omitRootObject);
		}

		private static XmlElement normalizeUnsupportedNodes(XmlElement inputEl)
		{
			// Works on a deep clone, so the caller's element is not changed.
			var el = (XmlElement)inputEl.CloneNode(true);
			purgeUnsupportedNodes(el);

			XmlElement retEl;

			using (var ms = new MemoryStream())
			{
				// ReSharper disable once AssignNullToNotNullAttribute
				using (var wrt = XmlWriter.Create(ms))
				{
					var wrtFixed = new XmlCheckCharactersWriterProxy(wrt);
					el.WriteTo(wrtFixed);
					wrt.Flush();
				}

				// A null resolver stops the load from fetching external resources.
				var newDoc = new XmlDocument{XmlResolver = null};
				var msbytes = ms.ToArray();
				// Writes the rewritten XML to trace on every call, whatever the switches are set
				// to.
				System.Diagnostics.Trace.WriteLine(System.Text.Encoding.UTF8.GetString(msbytes));

				// load
				ms.Seek(0L, SeekOrigin.Begin);
				// The writer left the stream at its end, so it is rewound before loading.
				newDoc.Load(ms);
				retEl = newDoc.DocumentElement;
			}

			return retEl;
		}

		private static void purgeUnsupportedNodes(XmlElement el)
		{
			// Nodes are queued and removed after the loop, because removing children while
			// enumerating ChildNodes would disturb the iteration. The text inside removed CDATA
			// sections is lost rather than kept as plain text.
			var nodesToRemove = new Queue<XmlNode>();
			foreach (XmlNode node in el.ChildNodes)
			{
				var nt = node.NodeType;
				switch (nt)
				{
					case XmlNodeType.Element:
						purgeUnsupportedNodes((XmlElement)node);
						break;

					case XmlNodeType.CDATA:
					case XmlNodeType.EntityReference:
					case XmlNodeType.Comment:
						nodesToRemove.Enqueue(node);
						break;
				}
			}

			foreach (var node in nodesToRemove)
			{
				el.RemoveChild(node);
			}
		}
	}
}
