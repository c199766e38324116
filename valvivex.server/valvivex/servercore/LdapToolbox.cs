using System;
using System.Text.RegularExpressions;
using System.Net;
using System.Diagnostics;
using System.Xml;

namespace valvivex.servercore {
	public class LdapToolbox {
		/**************************************************************************
		/// функция экранирования символов 
		/// <param name="s">исходная строка</param>		        
		/// <returns>Возвращает строку с удвоенными одинарными кавычками</returns>
		/// ***********************************************************************/
		public static string EscapeSqlString(string s) {
			return s.Replace("'","''"); 
		}
		public static string NormalizeAisUrlValue(string aisUrl) {
			try {
				new Uri(aisUrl);
			} catch (UriFormatException) {
				//wrong or empty aisUrl
				aisUrl = @"firebird://" + aisUrl;
			}
			// Only firebird URLs get the host replacement; other schemes come back unchanged.
			if(aisUrl.StartsWith(@"firebird://")) {
				try {
					aisUrl = ChangeIpToHostName(aisUrl);
				} catch (UriFormatException) {
					Trace.Fail("UriFormatException");
				}
			}
			return aisUrl;
		}
		//нормализует описателья базы в /aisDb/aisUrl 
		public static XmlDocument NormalizeAisUrl(XmlDocument doc) {
			XmlDocument res = null;
			var aisUrlNode = doc.SelectSingleNode("/aisDb/aisUrl") as XmlElement;
			// A missing element or empty text leaves the document unchanged.
			if(!String.IsNullOrEmpty(aisUrlNode?.InnerText)) {
				var s = aisUrlNode.InnerText.Trim();
				aisUrlNode.InnerText = NormalizeAisUrlValue(s);
			}
			return res ?? doc;
		}
		/// заменяет IP на имя сервера в строке с комментарием  
		/// "<aisDb><aisUrl>firebird://192.168.1.23/d:/file.aisdb?name=sa&amp;password=masterkey&amp;charFilter=ascii2utf8</aisUrl><name>'Ѕаза данных СЂР°СЃРїРѕР·РЅР°РІР°РЅРёСЏ'</name><aisRights>FullAccess</aisRights></aisDb>"
		public static string NormalizeAisUrl(string rawComment) {
			Console.WriteLine(rawComment);
			// With a null resolver, loading fetches no external resources.
			var doc = new XmlDocument() { XmlResolver = null };
			doc.LoadXml(rawComment);
			string res = NormalizeAisUrl(doc).OuterXml;
			Console.WriteLine(res);
			return res;
		}
		public static string ChangeIpToHostName(string aisUrl) {
			var uri = new Uri(aisUrl);
			if (IsValidateIP(uri.Host)) {
				String hostName = Dns.GetHostName();
				IPAddress[] ips = Dns.GetHostAddresses(hostName);
				foreach (IPAddress ip in ips) {
					if (uri.Host == ip.ToString()) {
						return aisUrl.Replace(ip.ToString(), hostName);
					}
				}
			}
			return aisUrl;
		}
		public static bool IsValidateIP(string host) {
			string ValidIpAddressRegex = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
			Regex reg = new Regex(ValidIpAddressRegex);
			if(String.IsNullOrEmpty(host))
				return false;
			return reg.IsMatch(host);
		}
	}
}
