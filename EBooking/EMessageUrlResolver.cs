/*
 * Works out the address of the electronic messaging service for a host, choosing the route by its
 * AisType string. For "DENTIST" it builds an HTTPS service URL from server name, port and database
 * id, and for "AMICUS" it turns the AIS URL path into a local DATA directory. For "PCDOKTOR" it
 * first asks whether the server carries a module of at least a required version, listed in the
 * manifest, and whether a SOAP call reports the messaging database as migrated; only then is the
 * server URL used, otherwise a late-bound database client supplies the address. Every method
 * traces entry and exit through one shared switch, and failures mostly end as a null result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using EBooking;

namespace EBooking
{
    /// <summary>
    /// Holds only static members; the trace switch is its one shared state.
    /// </summary>
    public class EMessageUrlResolver
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EMessageUrlResolver).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EMessageUrlResolver).ToString(), "1");

        /// <summary>
        /// Returns the resolved address, or null when no route produces one, and sets
        /// dentistConnectionString only on the "DENTIST" route.
        /// </summary>
        public static string ResolveEmessageUrl(IEMessageUrlResolver w, out string dentistConnectionString)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(ResolveEmessageUrl)}|{DateTime.Now.ToString("o")}|{w}");
            string res = null;
            dentistConnectionString = null;

            // The comparison is ordinal and case-sensitive, and because the literal is the
            // receiver a null AisType falls through to the last branch.
            if ("DENTIST".Equals(w.AisType))
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{"DENTIST"}: emessage initialization|{DateTime.Now.ToString("o")}");


                // Copied before the URL is built, so it is set even when the URL comes back null.
                dentistConnectionString = w.ConnectionString;

                string url2 = UrlFromIInitStruct(w, w.AisDbid, G2SharedCore.BetaEnabled);
                if (url2 != null)
                {
                    res = url2;
                }
            }
            else if ("PCDOKTOR".Equals(w.AisType))
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{"PCDOKTOR"}: emessage initialization|{DateTime.Now.ToString("o")}");

                try
                {
                    // NetType must be an integer string: "2" gives 2 and goes to UrlForPcdr, while
                    // "abc" or null leaves the result null without any lookup.
                    if (int.TryParse(w.NetType, out int netTypeNum))
                    {
                        string url2 = UrlForPcdr(netTypeNum, w);
                        if (url2 != null)
                        {
                            res = url2;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch logs whether or not the switch is enabled, and the result stays
                    // null.
                    Trace.WriteLine(ex.ToString());
                }
            }
            else
            {
                // Covers "AMICUS" and every other type, including null; UrlFromIInitStruct returns
                // a path only for "AMICUS" and null for the rest.
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{"???"}: emessage initialization|{DateTime.Now.ToString("o")}|{w.AisType}");
                string url2 = UrlFromIInitStruct(w, w.AisDbid, G2SharedCore.BetaEnabled);
                if (url2 != null)
                {
                    res = url2;
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(ResolveEmessageUrl)}|{DateTime.Now.ToString("o")}|{w}|{res}");
            return res;

        }

        /// <summary>
        /// Returns a local directory path, not a URL: the path part of the AIS URL is placed under
        /// the application folder and "DATA" is appended. A null or malformed url throws from the
        /// Uri constructor, and nothing in this class catches that.
        /// </summary>
        public static string UrlForAmicus(string url, string g2SharedFolderRootDir)
        {
            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|+{1}.{2}|{3}|{4}|{5}"
                        ,
                            ssIntf.DisplayName
                        ,
                            nameof(EMessageUrlResolver)
                        ,
                            nameof(UrlForAmicus)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            url
                        ,
                            g2SharedFolderRootDir
                        )
                );


            Uri uri = new Uri(url);
            string appDir;
            if (g2SharedFolderRootDir != null)
            {
                appDir = g2SharedFolderRootDir;
            }
            else
            {
                // Without a shared folder root, the directory of the host process's main
                // executable is used.
                appDir = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(appDir)}|{DateTime.Now.ToString("o")}|{appDir}");

            string relativeDatabaseDir = uri.LocalPath.TrimStart('/').Replace('/', '\\');
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(relativeDatabaseDir)}|{DateTime.Now.ToString("o")}|{relativeDatabaseDir}");

            // Continuing the example with appDir "C:\App", the result is
            // "C:\App\ebooking\db\DATA".
            string databaseDir = System.IO.Path.Combine(System.IO.Path.Combine(appDir, relativeDatabaseDir), "DATA");
            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|-{1}.{2}|{3}|{4}"
                        ,
                            ssIntf.DisplayName
                        ,
                                  nameof(EMessageUrlResolver)
                              ,
                            nameof(UrlForAmicus)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            databaseDir
                        )
                );
            return databaseDir;
        }

        /// <summary>
        /// Tries the server-derived address first and falls back to asking the database client only
        /// when that returns null or blank. Exceptions from the fallback are not caught here and
        /// reach the catch in ResolveEmessageUrl.
        /// </summary>
        public static string UrlForPcdr(int netTypeNum, IEMessageUrlResolver w)
        {
            Trace.WriteLineIf
            (
                ssIntf.Enabled
            ,
                string.Format
                    (
                        "[{0}]|+{1}.{2}|{3}|{4}"
                    ,
                        ssIntf.DisplayName
                    ,
                          nameof(EMessageUrlResolver)
                      ,
                        nameof(UrlForPcdr)
                    ,
                        DateTime.Now.ToString("o")
                    ,
                        netTypeNum
                    )
            );


            string emessageUrlFromEvrovio = UrlAddressForEmessageFromEvrovio(w);
            string url2 = null;
            // Blank counts as missing too, so a whitespace-only address from the server check also
            // triggers the fallback.
            if (!string.IsNullOrWhiteSpace(emessageUrlFromEvrovio))
            {
                url2 = emessageUrlFromEvrovio;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(EMessageUrlResolver)}.UrlForPcdrOld|{DateTime.Now.ToString("o")}|{netTypeNum}");

                // Loaded by name and public key token at run time, so this path needs no
                // compile-time reference to the client type.
                Assembly msqlclimAssembly = Assembly.Load("MSQLclim, PublicKeyToken=78e00a37dbb6a03f");
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(msqlclimAssembly)}|{DateTime.Now.ToString("o")}|{msqlclimAssembly}");
                // The client is created and invoked through reflection; GetSrvAddrNet receives the
                // same product code string that UrlAddressForEmessageFromEvrovio uses and the
                // parsed network type number.
                object comDatabaseClient = msqlclimAssembly.CreateInstance("MSQL.ComDatabaseClient");
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(comDatabaseClient)}|{DateTime.Now.ToString("o")}|{comDatabaseClient}");

                // tady je potreba ziskat polohu emessage, kterou ma resit
                object res = comDatabaseClient.GetType().InvokeMember("GetSrvAddrNet", BindingFlags.InvokeMethod, null, comDatabaseClient, new object[] { "{81F07A4F-A47E-4E0F-A75D-D24BD09BB2D8}", netTypeNum });
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(res)}|{DateTime.Now.ToString("o")}|{res}");
                // A null or blank reply leaves url2 null, which ResolveEmessageUrl passes on as
                // null.
                if (res != null && !string.IsNullOrWhiteSpace(res.ToString()))
                {
                    url2 = res.ToString();
                }

                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(EMessageUrlResolver)}.UrlForPcdrOld|{DateTime.Now.ToString("o")}|{url2}");
            }

            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|-{1}.{2}|{3}|{4}|{5}"
                        ,
                            ssIntf.DisplayName
                        ,
                            nameof(EMessageUrlResolver)
                        ,
nameof(UrlForPcdr)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            netTypeNum
                        ,
                            url2
                        )
                );
            return url2;
        }

        /// <summary>
        /// The database id comes from the separate dbid argument, not from initStruct, and the
        /// AisType switch is case-sensitive with null going to the default branch.
        /// </summary>
        public static string UrlFromIInitStruct(IEmessageInitStruct initStruct, Guid dbid, bool betaEnabled)
        {
            Trace.WriteLineIf
            (
                ssIntf.Enabled
            ,
                string.Format
                    (
                        "[{0}]|+{1}.{2}|{3}|{4}|{5}"
                    ,
                        ssIntf.DisplayName
                    ,
                          nameof(EMessageUrlResolver)
                      ,
                        nameof(UrlFromIInitStruct)
                    ,
                        DateTime.Now.ToString("o")
                    ,
                        initStruct
                    ,
                        initStruct.AisType
                    )
            );


            string url;
            switch (initStruct.AisType)
            {
                case "AMICUS":
                    {
                        url = UrlForAmicus(initStruct.AisUrl, initStruct.G2SharedFolderRootDir);
                        break;
                    }

                case "DENTIST":
                    {
                        url = $"https://{initStruct.ServerName}:{initStruct.ServerPort}/a/{dbid.ToString("N")}/ecommunication/ecommunication-1/msql.svc";
                        break;
                    }

                default:
                    {
                        // Any other type, "PCDOKTOR" included, yields null here.
                        url = null;
                        break;
                    }
            }
            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|-{1}.{2}|{3}|{4}"
                        ,
                            ssIntf.DisplayName
                        ,
                            nameof(EMessageUrlResolver)
                        ,
                            nameof(UrlFromIInitStruct)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            url
                        )
                );

            return url;
        }

        private static string Cgmurl2EmessageUrl(string evroviourl)
        {
            Trace.WriteLineIf
            (
                ssIntf.Enabled
            ,
                string.Format
                    (
                        "[{0}]|+{1}.{2}|{3}|{4}"
                    ,
                        ssIntf.DisplayName
                    ,
                          nameof(EMessageUrlResolver)
                      ,
                        nameof(Cgmurl2EmessageUrl)
                    ,
                        DateTime.Now.ToString("o")
                    ,
                        evroviourl
                    )
            );
            string res = null;
            if (!string.IsNullOrWhiteSpace(evroviourl))
            {
                var splited = evroviourl.Split('|');
                // Exactly two parts are required: "a|b|c" or a string without a pipe gives null,
                // as does a blank part such as the empty dbid produced for an empty id.
                if (splited.Length == 2)
                {
                    string serverpart = splited[0];
                    string dbid = splited[1];
                    if (!string.IsNullOrWhiteSpace(serverpart) && !string.IsNullOrWhiteSpace(dbid))
                    {
                        res = $"{serverpart}a/{dbid}/ecommunication/ecommunication-1/msql.svc";
                    }
                }
            }
            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|-{1}.{2}|{3}|{4}"
                        ,
                            ssIntf.DisplayName
                        ,
                            nameof(EMessageUrlResolver)
                        ,
                            nameof(Cgmurl2EmessageUrl)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            res
                        )
                );
            return res;
        }

        /// <summary>
        /// Builds the same service URL directly from the resolver's server name, port and database
        /// id, with no blank checks, so it never returns null.
        /// </summary>
        private static string Cgmurl2EmessageUrl(IEMessageUrlResolver w)
        {
            Trace.WriteLineIf
            (
                ssIntf.Enabled
            ,
                string.Format
                    (
                        "[{0}]|+{1}.{2}|{3}|{4}"
                    ,
                        ssIntf.DisplayName
                    ,
                          nameof(EMessageUrlResolver)
                      ,
                        nameof(Cgmurl2EmessageUrl)
                    ,
                        DateTime.Now.ToString("o")
                    ,
                        w
                    )
            );
            string url2 = $"https://{w.ServerName}:{w.ServerPort}/a/{w.AisDbid.ToString("N")}/ecommunication/ecommunication-1/msql.svc";

            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|-{1}.{2}|{3}|{4}"
                        ,
                            ssIntf.DisplayName
                        ,
                           nameof(EMessageUrlResolver)
                       ,
                            nameof(Cgmurl2EmessageUrl)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            url2
                        )
                );
            return url2;
        }

        private static string GetEvrovioUrl
            (
                IEMessageUrlResolver w
            ,
                string productCode
            ,
                string requiredServerModuleProductCode
            ,
                string requiredServerModuleMinVersion
            )
        {
            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|+{1}.{2}|{3}|productCode:{4}|w:{5}|requiredServerModuleProductCode:{6}|requiredServerModuleMinVersion:{7}"
                        ,
                            ssIntf.DisplayName
                        ,
                            nameof(EMessageUrlResolver)
                        ,
                            nameof(GetEvrovioUrl)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            productCode
                        ,
                            w
                        ,
                            requiredServerModuleProductCode
                        ,
                            requiredServerModuleMinVersion
                        )
                );
            string res = string.Empty;
            try
            {
                string frmt = "https://{0}:{1}/|{2}";
                string evrovioUrl = string.Format(frmt, w.ServerName, w.ServerPort, w.AisDbid.Equals(Guid.Empty) ? "" : w.AisDbid.ToString("N"));
                Trace.WriteLine(evrovioUrl);
                // A blank server name or port leaves res empty whatever the module requirements
                // are.
                if (!string.IsNullOrWhiteSpace(w.ServerName) && !string.IsNullOrWhiteSpace(w.ServerPort))
                {
                    // No required module means no manifest check, and the URL is accepted as is.
                    if (string.IsNullOrWhiteSpace(requiredServerModuleProductCode))
                    {
                        res = evrovioUrl;
                    }
                    else
                    {
                        // When a module is required, a missing manifest leaves res empty.
                        if (w.Manifest != null)
                        {
                            // nejprve otestuji pritomnost manifestu o potrebnem produku, jeho pritomnost
                            // neni podminkou -pokud sollaza/amicus nebylo nainstalovano deployment balickem i nektere dalsi moduly nemusi byt registrovane vubec ani v
                            // pripade ze hejsou doinstalovany -etotalo je potreba vyznacit ve vystupnim manifestu, cimz dojde k tomu, ze nedojde k uplnému opisu
                            // vsech moduluu z manifestu. Pokud bude produkt v manifestu nalezen, je potreba zkontrolovat
                            // minimalni verzi produktu, ktera je pozadovana.
                            string xpathAdressProductNode = "deploy/product[@productCode='" + requiredServerModuleProductCode + "']/s/@pv";
                            // The XPath is evaluated relative to the manifest node and selects the
                            // pv attribute of an s child of the product element whose productCode
                            // matches exactly, braces included; no match leaves res empty.
                            XmlAttribute productNodeVersion = w.Manifest.SelectSingleNode(xpathAdressProductNode) as XmlAttribute;
                            if (productNodeVersion != null)
                            {
                                // uzel nalezen
                                Trace.WriteLineIf
                                    (
                                        ssIntf.Enabled
                                    ,
                                        string.Format
                                            (
                                                "[{0}]|{1}.{2}|foundproduct|{3}"
                                            ,
                                                ssIntf.DisplayName
                                            ,
                                                nameof(EMessageUrlResolver)
                                            ,
                                                nameof(GetEvrovioUrl)
                                            ,
                                                DateTime.Now.ToString("o")
                                            )
                                    );
                                // atribut nalezen, 
                                if (string.IsNullOrWhiteSpace(requiredServerModuleMinVersion))
                                {
                                    // pokud chybi v deklraci hodnota, produkt je nalezen a verze neni vyzadovana,
                                    // tedka bude vracena url adresa serveru,vse v prubehu

                                    res = evrovioUrl;
                                }
                                else
                                {
                                    // pokud je tato hodnota neprazdna, pak je nutne otestovat
                                    // zda hodnota a atributu verze je vetsi nebo rovna minimalni pozadovane
                                    // verzi. pokud ano, pak to znamena, ze url adresa je v tomto pripade dobra
                                    // jinak verze v produktu je nastavena na nizsi verzi a muze tedy demzkoit (nebo nemusi) ze ona beta server neposkytuje 
                                    // pozadovnane sluzby a je tedy nutne vratit prazdny retezec

                                    Version productNodeVersionUsedVersion;
                                    Version productNodeVersionRequiredVersion;
                                    if (Version.TryParse(productNodeVersion.Value, out Version v1) && Version.TryParse(requiredServerModuleMinVersion, out Version v2))
                                    {
                                        Trace.WriteLineIf
                                            (
                                                ssIntf.Enabled
                                            ,
                                                string.Format
                                                    (
                                                        "[{0}]|{1}.{2}|versions|{3}|{4}|{5}"
                                                    ,
                                                        ssIntf.DisplayName
                                                    ,
                                                        nameof(EMessageUrlResolver)
                                                    ,
                                                        nameof(GetEvrovioUrl)
                                                    ,
                                                        DateTime.Now.ToString("o")
                                                    ,
                                                        v1
                                                    ,
                                                        v2
                                                    )
                                            );
                                        productNodeVersionUsedVersion = v1;
                                        productNodeVersionRequiredVersion = v2;
                                        // An equal version counts as sufficient because the test
                                        // is >= 0.
                                        if (productNodeVersionUsedVersion.CompareTo(productNodeVersionRequiredVersion) >= 0)
                                        {
                                            res = evrovioUrl;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|x{nameof(EMessageUrlResolver)}.{nameof(GetEvrovioUrl)}|{DateTime.Now.ToString("o")}|{ex.ToString()}");
                // Any exception ends as an empty string, not null; callers test with
                // IsNullOrWhiteSpace, so both mean rejected.
                res = string.Empty;
            }

            Trace.WriteLineIf
                (
                    ssIntf.Enabled
                ,
                    string.Format
                        (
                            "[{0}]|-{1}.{2}|{3}|{4}"
                        ,
                            ssIntf.DisplayName
                        ,
                            nameof(EMessageUrlResolver)
                        ,
                            nameof(GetEvrovioUrl)
                        ,
                            DateTime.Now.ToString("o")
                        ,
                            res
                        )
                );


            return res;
        }

        /// <summary>
        /// Sends a fixed SOAP request to the service URL and returns true only when the reply
        /// reports success with the value 1. Network, HTTP-status and XML errors are not caught
        /// here and propagate to UrlAddressForEmessageFromEvrovio.
        /// </summary>
        private static bool IsEmessageDatabasemigratedToPostgres(string restUrl)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(IsEmessageDatabasemigratedToPostgres)}|{DateTime.Now.ToString("o")}|{restUrl}");
            bool res = false;


            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(restUrl);

            {
                string proxyparamname = System.Configuration.ConfigurationManager.AppSettings["proxy"];
                // The "proxy" app setting selects the route: missing, blank or "0" bypasses any
                // proxy, and any other value uses the system default proxy.
                if (string.IsNullOrWhiteSpace(proxyparamname) || "0".Equals(proxyparamname))
                {
                    request.Proxy = null;
                }
                else
                {
                    request.Proxy = WebRequest.DefaultWebProxy;
                }
            }
            request.Method = "POST";


            request.Headers.Add("SOAPAction", "http://cz.valvivex.com/IMSQLWcfInterface/NetDo");
            request.ContentType = "text/xml; charset=utf-8";
            // With a Type argument, GetManifestResourceStream prefixes the name with that type's
            // namespace, so the embedded resource is looked up as
            // EBooking.Requests.IsImportedRequest.xml.
            using (Stream reqstr = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(EMessageUrlResolver), "Requests.IsImportedRequest.xml"))
            {
                request.ContentLength = reqstr.Length;
                using (Stream reqBodyConten = request.GetRequestStream())
                {
                    reqstr.CopyTo(reqBodyConten);
                }
            }


            // GetResponse throws WebException for an error status or a failed connection, so a
            // false result means the server answered but did not confirm.
            using (WebResponse response = request.GetResponse())
            {
                Stream rspBodyObject = response.GetResponseStream();
                if (rspBodyObject != null)
                {
                    // With XmlResolver set to null, loading the reply does not fetch external DTDs
                    // or entities.
                    XmlDocument responseXmlDocument = new XmlDocument() { XmlResolver = null };
                    responseXmlDocument.Load(rspBodyObject);

                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(responseXmlDocument.NameTable);
                    namespaceManager.AddNamespace("s", @"http://schemas.xmlsoap.org/soap/envelope/");
                    namespaceManager.AddNamespace("valvivex", @"http://cz.valvivex.com/");
                    namespaceManager.AddNamespace("a", @"http://schemas.microsoft.com/2003/10/Serialization/Arrays");

                    XmlElement returnCodeXmlElement = responseXmlDocument.SelectSingleNode(@"/s:Envelope/s:Body/valvivex:NetDoResponse/valvivex:NetDoResult", namespaceManager) as XmlElement;
                    // XPath positions start at 1, so anyType[2] is the second element of the v5
                    // array.
                    XmlElement returnValueXmlElement = responseXmlDocument.SelectSingleNode(@"/s:Envelope/s:Body/valvivex:NetDoResponse/valvivex:v5/a:anyType[2]", namespaceManager) as XmlElement;

                    // Both values are trimmed and compared case-sensitively: NetDoResult "true"
                    // with a value of "1" gives true, while "True" or a value of "0" leaves false.
                    if
                    (
                        returnCodeXmlElement != null
                    && returnValueXmlElement != null
                    && returnCodeXmlElement.InnerText != null
                    && returnValueXmlElement.InnerText != null
                    && "true".Equals(returnCodeXmlElement.InnerText.Trim())
                    && "1".Equals(returnValueXmlElement.InnerText.Trim())
                    )
                    {
                        // uspech
                        res = true;
                    }

                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(IsEmessageDatabasemigratedToPostgres)}|{DateTime.Now.ToString("o")}|{res}");

            return res;
        }

        /// <summary>
        /// cil je pokud mozny najit adresu emessage, jinak vraci null,
        /// to se muze vyskytnout tehdy, pokud data nejsou v cest migrovana
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        private static string UrlAddressForEmessageFromEvrovio(IEMessageUrlResolver w)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+UrlGenericFromEvrovio|{DateTime.Now.ToString("o")}|w:{w?.ToString() ?? "<null>"}");

            string res = null;
            try
            {
                if (w != null)
                {
                    string evrovioUrl = GetEvrovioUrl
                        (
                            w
                        ,
                            "{81F07A4F-A47E-4E0F-A75D-D24BD09BB2D8}"
                        ,
                            "{3850A53F-8A0E-45E1-9F11-D801237D3694}"
                        ,
                            "1.4.93.70"
                        );
                    // Only the non-empty result matters here; the URL actually returned is rebuilt
                    // from the resolver by Cgmurl2EmessageUrl.
                    if (!string.IsNullOrWhiteSpace(evrovioUrl))
                    {
                        string emessageUrl = Cgmurl2EmessageUrl(w);
                        // Short-circuit evaluation sends the migration request only when the URL
                        // is not blank.
                        if (!string.IsNullOrWhiteSpace(emessageUrl) && IsEmessageDatabasemigratedToPostgres(emessageUrl))
                        {
                            res = emessageUrl;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including network errors from the migration check, ends as null,
                // which makes UrlForPcdr fall back to the database client.
                Trace.WriteLine("EXCEPTION ppři zjišťování url adresy na emessage na evroviou");
                Trace.WriteLine(exc.ToString());
                res = null;
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-UrlGenericFromEvrovio|{DateTime.Now.ToString("o")}|{w}|{res}");
            return res;
        }


    }

}
