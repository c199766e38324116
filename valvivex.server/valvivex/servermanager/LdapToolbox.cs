using System;
using System.Diagnostics;
using System.Xml;

namespace valvivex.servermanager
{
  public class LdapToolbox
  {
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(LdapToolbox).Name.ToLowerInvariant()
      , string.Format("Protokoluje rozhraní {0}", typeof(LdapToolbox)), "1");


    /// <summary>
    /// Doubles every single quote for use inside an SQL string literal; a null argument throws.
    /// </summary>
    public static string EscapeSqlString(string s)
    {
      return s.Replace("'", "''");
    }

    /// <summary>
    /// Turns every forward slash into a backslash, e.g. "C:/Data/db.fdb" becomes "C:\Data\db.fdb".
    /// </summary>
    public static string EscapeSlashToBackSlash(string s)
    {
      Logger.WriteToLog(ssIntf, "EscapeSlashToBackSlash", s);
      return s.Replace("/", @"\");
    }

    public static string NormalizeAisUrlValue(string aisUrl, string aisType = null)
    {
      Logger.WriteToLog(ssIntf, "+NormalizeAisUrlValue", aisUrl, aisType);

      // Null or empty values come back unchanged.
      if (string.IsNullOrEmpty(aisUrl)) {
        Logger.WriteToLog(ssIntf, "-NormalizeAisUrlValue", aisUrl, aisType);
        return aisUrl;
      }

      // For every type except CLICKBOX (a null type included) the value is probed as an absolute
      // URI; a value without a scheme, such as "srv/alias:C:/db.fdb", makes the Uri constructor
      // throw and is then treated as a firebird address.
      if (aisType?.ToUpper() != "CLICKBOX") {
        try {
          var aisUri = new Uri(aisUrl);
        }
        catch (UriFormatException) {
          aisUrl = "firebird://" + aisUrl;
          // The type defaults to MEDICUS only when none was given; a value with an explicit
          // non-MEDICUS type is prefixed but then returned by the type check below.
          if (string.IsNullOrEmpty(aisType)) {
            aisType = "MEDICUS";
          }
        }
      }

      // upravit aisurl
      if (aisType?.ToUpper() != "MEDICUS") {
        Logger.WriteToLog(ssIntf, "-NormalizeAisUrlValue", "NO MEDICUS, EXIT");
        return aisUrl;
      }

      // Only firebird URLs are rewritten; a UriFormatException from parsing inside
      // ChangeIpToHostName is logged here and the value returned as it is.
      if (aisUrl.StartsWith("firebird://")) {
        try {
          aisUrl = ChangeIpToHostName(aisUrl);
        }
        catch (UriFormatException ex) {
          Logger.WriteToLog(ssIntf, "NormalizeAisUrlValue", ex, "UriFormatException", aisUrl);
        }
      }
      return aisUrl;
    }

    public static XmlDocument NormalizeAisUrl(XmlDocument doc) {
      // A missing element gives null, and surrounding whitespace is trimmed before the checks.
      var aisUrl = doc.SelectSingleNode("/aisDb/aisUrl")?.InnerText.Trim();
      var aisType = doc.SelectSingleNode("/aisDb/aisType")?.InnerText.Trim();
      // Both aisUrl and aisType must be non-empty, otherwise the document is returned untouched;
      // when they are, the same document instance is changed in place and returned.
      if (!string.IsNullOrEmpty(aisUrl) && !string.IsNullOrEmpty(aisType)) {
        var aisUrlelement = doc.SelectSingleNode("/aisDb/aisUrl") as XmlElement;
        aisUrlelement.InnerText = NormalizeAisUrlValue(aisUrl, aisType);
      }

      return doc;
    }

    public static string NormalizeAisUrl(string rawComment)
    {
      Logger.WriteToLog(ssIntf, "+NormalizeAisUrl", rawComment);

      // With XmlResolver set to null no external DTDs or entities are fetched while parsing.
      // Malformed XML makes LoadXml throw, and that exception reaches the caller.
      var doc = new XmlDocument() { XmlResolver = null };
      doc.LoadXml(rawComment);

      string ret = NormalizeAisUrl(doc).OuterXml;
      Logger.WriteToLog(ssIntf, "-NormalizeAisUrl", ret);
      return ret;
    }

    public static string ChangeIpToHostName(string aisUrl)
    {
      Logger.WriteToLog(ssIntf, "+ChangeIpToHostName", aisUrl);

      // Parsing happens outside the try, so an invalid URL throws to the caller; any later failure
      // is logged and the original string returned.
      Uri aisUri = new Uri(aisUrl);
      try {
        string serverHostName = System.Net.Dns.GetHostName();

        // An IPv4 host that matches one of this machine's own addresses is replaced by the machine
        // name.
        if (IsValidateIP(aisUri.Host)) {
          System.Net.IPAddress[] serverLocalAddress = System.Net.Dns.GetHostAddresses(serverHostName);
          foreach (var iaddr in serverLocalAddress) {
            if (aisUri.Host.Contains(iaddr.ToString())) {   //protoze firebird na konci muze mit '/' a ten ipaddress.tostring ne
              aisUri = ReplaceHost(aisUri, serverHostName.ToUpper());
            }
          }
        }
        // For the firebird scheme any host that differs from the machine name, compared
        // case-insensitively, is replaced as well.
        if (aisUri.Scheme.ToLower() == "firebird") {
          Logger.WriteToLog(ssIntf, "ChangeIpToHostName", "aisUri.Scheme == firebird", serverHostName.ToUpper(), aisUri.Host.ToUpper());
          if (serverHostName.ToUpper() != aisUri.Host.ToUpper()) {
            Logger.WriteToLog(ssIntf, "ChangeIpToHostName", "serverHostName != aisUri.Host");
            aisUri = ReplaceHost(aisUri, serverHostName.ToUpper());
          }
        }

        string ret = NormalizeUrlWithBackslash(aisUri);
        Logger.WriteToLog(ssIntf, "-ChangeIpToHostName", aisUrl, ret);
        return ret;
      } catch (Exception ex) {
        Logger.WriteToLog(ssIntf, "ChangeIpToHostName", ex, aisUrl);
        return aisUrl;
      }
    }

    internal static bool IsValidateIP(string host)
    {
      string regexIP = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
      System.Text.RegularExpressions.Regex reValidIP = new System.Text.RegularExpressions.Regex(regexIP);

      var ret = !string.IsNullOrEmpty(host) && reValidIP.IsMatch(host);
      Logger.WriteToLog(ssIntf, "IsValidateIP", host, ret);
      return ret;
    }

    internal static string NormalizeUrlWithBackslash(Uri uri)
    {
      Logger.WriteToLog(ssIntf, "+NormalizeUrlWithBackslash", "Uri", uri);
      if (uri == null) {
        Logger.WriteToLog(ssIntf, "-NormalizeUrlWithBackslash", "Uri", "<null>");
        return null;
      }

      string ret;
      try {
        // AbsolutePath is percent-encoded, so it is decoded before splitting, turning "%20" back
        // into a space.
        string tempUri = System.Web.HttpUtility.UrlDecode(uri.AbsolutePath);
        Logger.WriteToLog(ssIntf, "NormalizeUrlWithBackslash", "uuri=" + tempUri);
        var idiv = tempUri.IndexOf(':');
        if (idiv != -1) {
          string influx = tempUri.Substring(1, idiv-1);
          string incat = EscapeSlashToBackSlash(tempUri.Substring(idiv + 1));
          ret = uri.Scheme.ToLower() == "firebird"
            ? uri.Scheme.ToLower() + "://" + uri.Host.ToUpper() + "/" + influx + ":" + incat.ToUpper() + uri.Query
            : uri.Scheme + "://" + uri.Host + "/" + influx + ":" + incat + uri.Query;
        } else {
          ret = uri.ToString();
        }
      } catch(Exception ex) {
        Logger.WriteToLog(ssIntf, "NormalizeUrlWithBackslash", ex, uri);
        ret = uri.ToString();
      }
      Logger.WriteToLog(ssIntf, "-NormalizeUrlWithBackslash", ret);
      return ret;
    }

    internal static Uri ReplaceHost(Uri uri, string host)
    {
      // A null URI or an empty host returns the input unchanged; a host that UriBuilder rejects is
      // logged and the original URI returned.
      if (uri == null || string.IsNullOrEmpty(host)) { return uri; }

      Logger.WriteToLog(ssIntf, "+ReplaceHost", uri, host);

      try {
        var builder = new UriBuilder(uri);
        builder.Host = host;
        uri = builder.Uri;
      } catch (Exception ex) {
        Logger.WriteToLog(ssIntf, "ReplaceHost", ex);
      }

      Logger.WriteToLog(ssIntf, "-ReplaceHost", uri);
      return uri;
    }
  }
}
