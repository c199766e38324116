/*
 * Builds the connection object for an AIS described by IDatabaseAisInfo, choosing the
 * implementation from AisType and, for PCDOKTOR, from the URL scheme. For a cache URL, the
 * connection style is decided from application settings, falling back to the core server's config
 * file under the installation root, two levels above the executable's folder. Deferred cache
 * connections come from a cache owned by the factory and released in Dispose. Create wraps the
 * same result in an interface-independent wrapper.
 */
namespace ixberen
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using valvivex.lib;
    using valvivex.servermanager.g2server;
    using EBooking;

    public class G2ConnectorFactory : IG2ConnectorFactory, IDisposable, IG2ConnectorIndependentFactory
    {
        /// <summary>
        /// Trace switches named after the class. The tracing below is gated by the Debug switch,
        /// which defaults to off; the other switch defaults to on.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G2ConnectorFactory).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G2ConnectorFactory).ToString(), "1");
        private static BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(G2ConnectorFactory).Name.ToLowerInvariant() + "Debug", "Protokoluje Debug rozhranni " + typeof(G2ConnectorFactory).ToString(), "0");
        /// <summary>
        /// Owned by this factory: the deferred connections handed out by CreateG2Interface live
        /// here until Dispose.
        /// </summary>
        private readonly CachedDefferedmsmConnections cacheConnections = new CachedDefferedmsmConnections();

        /// <summary>
        /// Set when running inside the core process; its only effect is to rule out OverEvrovio in
        /// DetermineCacheConnectionType.
        /// </summary>
        private bool isCore;

        public G2ConnectorFactory(bool isCore)
        {
            this.isCore = isCore;
        }

        public G2ConnectorFactory()
            : this(false)
        {
        }

        /// <summary>
        /// Builds through CreateG2Interface, so it throws in the same cases for unusable
        /// configurations.
        /// </summary>
        public IG2InterfaceIndependent Create(IDatabaseAisInfo db)
        {
            var aReal = CreateG2Interface(db);

            return new G2InterfaceIndependentWrapper(aReal);
        }
        
        /// <summary>
        /// A null config, or an AisType other than the four exact, case-sensitive names, leaves
        /// handler null and ends in InvalidOperationException; the method never returns null.
        /// </summary>
        public IG2Interface2 CreateG2Interface(IDatabaseAisInfo aisConfig)
        {
            IG2Interface2 handler = null;

            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{2}]+G2ConnectorFactory.Create|{0}|{1}", DateTime.Now.ToString("o"), aisConfig, ssIntfDebug.DisplayName));
            if (aisConfig != null)
            {
                Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{2}]G2ConnectorFactory.Create - AisType|{0}|{1}", DateTime.Now.ToString("o"), aisConfig.AisType, ssIntfDebug.DisplayName));
                switch (aisConfig.AisType)
                {
                    case "PCDOKTOR":
                        {
                            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]aisConfig.AisUrl.OriginalString|{0}", aisConfig.AisUrl.OriginalString, ssIntfDebug.DisplayName));
                            Uri serverUri = new Uri(aisConfig.AisUrl.OriginalString);
                            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{2}]Create - serverUri|{0}|{1}", DateTime.Now.ToString("o"), serverUri, ssIntfDebug.DisplayName));
                            if (serverUri.Scheme == "cache")
                            {
                                // The connection style is read from configuration on every call,
                                // not stored in the factory.
                                CacheConnectionType cacheConnectionType = this.DetermineCacheConnectionType();

                                if (cacheConnectionType == CacheConnectionType.OverEvrovio)
                                {
                                    Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]Create - PCDOKTOR Over Cgmsrver|{0}", DateTime.Now.ToString("o"), ssIntfDebug.DisplayName));

                                    handler = new G2PcdrCacheOverEvrovioImpl(aisConfig.Dbid, aisConfig.AisType, aisConfig.AisUrl.OriginalString);
                                }
                                else
                                {
                                    Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]Create - deffered msm|{0}|{2}", DateTime.Now.ToString("o"), ssIntfDebug.DisplayName, cacheConnectionType));
                                    // A deferred connection from the factory's cache; the adaptor
                                    // gets false here and true in the non-cache branch.
                                    IG2InterfaceWithUrl msm = this.cacheConnections.ObtainCacheImplDeffered(aisConfig, cacheConnectionType);
                                    handler = new G2Interface2Adaptor(aisConfig.AisUrl.OriginalString, msm, false);
                                }
                            }
                            else
                            {
                                Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]Create - PCDOKTOR DCOM branch|{0}", DateTime.Now.ToString("o"), ssIntfDebug.DisplayName));
                                var msm = new G2PcdrCacheImpl(serverUri.Scheme);
                                handler = new G2Interface2Adaptor(aisConfig.AisUrl.OriginalString, msm, true);
                            }
                        }

                        break;

                    case "AMICUS":
                        Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]aisConfig.AisUrl.OriginalString|{0}", aisConfig.AisUrl.OriginalString, ssIntfDebug.DisplayName));
                        handler = new G2AmicusImpl(aisConfig.AisUrl.OriginalString);
                        break;

                    case "DENTIST":
                        Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]aisConfig.AisUrl.OriginalString|{0}", aisConfig.AisUrl.OriginalString, ssIntfDebug.DisplayName));
                        handler = new G2DentistImpl(aisConfig.AisUrl.OriginalString);
                        break;

                    case "MEDICUS":
                        Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]aisConfig.AisUrl.OriginalString|{0}", aisConfig.AisUrl.OriginalString, ssIntfDebug.DisplayName));
                        handler = new G2MedicuImpl(aisConfig.AisUrl.OriginalString);
                        break;
                }
            }

            if (handler == null)
            {
                throw new InvalidOperationException(string.Format("K zadanému dbid:{0} není možné vytvořit spojení na G2 server.", aisConfig));
            }

            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{2}]|-Create|{0}|{1}", DateTime.Now.ToString("o"), handler, ssIntfDebug.DisplayName));
            return handler;
        }

        public void Dispose()
        {
            this.cacheConnections.Dispose();
        }

        /// <summary>
        /// Returns the parent of the executable folder's parent, with one trailing backslash; for
        /// an executable in R\bin\x, the result is R\.
        /// </summary>
        private static string GetEvroVioRootDir()
        {
            FileInfo fi = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            DirectoryInfo currentDir = fi.Directory;

            var binDir = currentDir.Parent;
            var rootDir = binDir.Parent;
            return rootDir.FullName.TrimEnd("\\".ToCharArray()) + @"\";
        }

        /// <summary>
        /// Looks up the key in this process's appSettings first; a blank or whitespace value counts
        /// as missing and triggers the fallback to the core config file. Returns null when neither
        /// source has a value, or the original blank value if one was found and the file offers
        /// nothing better.
        /// </summary>
        private static string GetWholeServerConfig(string configAttribute)
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{2}]|+GetWholeServerConfig|{0}|{1}", DateTime.Now.ToString("o"), configAttribute, ssIntfDebug.DisplayName));

            // nacti konfigurace sam
            string configValue = ConfigurationManager.AppSettings[configAttribute];

            if (string.IsNullOrWhiteSpace(configValue))
            {
                var serverCoreConfigFile = Path.Combine(GetEvroVioRootDir(), @"bin\core\valvivex.servercore.exe.config");
                Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{2}]|serverCoreConfigFile|{0}|{1}", DateTime.Now.ToString("o"), serverCoreConfigFile, ssIntfDebug.DisplayName));
                if (File.Exists(serverCoreConfigFile))
                {
                    // With XmlResolver set to null, loading fetches no external resources; the
                    // XPath picks the value attribute of the add element with the requested key.
                    var doc = new XmlDocument() { XmlResolver = null };
                    doc.Load(serverCoreConfigFile);
                    var node = doc.SelectSingleNode("/configuration/appSettings/add[@key=\"" + configAttribute + "\"]/@value");
                    if (node != null && !string.IsNullOrWhiteSpace(node.Value))
                    {
                        configValue = node.Value;
                    }
                }
            }

            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{3}]|+GetWholeServerConfig|{0}|{1}|{2}", DateTime.Now.ToString("o"), configAttribute, configValue, ssIntfDebug.DisplayName));

            return configValue;
        }

        /// <summary>
        /// Both keys are always read before deciding. Example: in the core process with both keys
        /// set, the result is CacheDirect; outside the core process with only RemoteG2Connection
        /// set, it is OverEvrovio; with neither key set, it is MsmAtvivate.
        /// </summary>
        private CacheConnectionType DetermineCacheConnectionType()
        {
            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{1}]|+DetermineCacheConnectionType|{0}", DateTime.Now.ToString("o"), ssIntfDebug.DisplayName));
            string cachedirect = GetWholeServerConfig("CacheDirect");

            string remoteG2Connection = GetWholeServerConfig("RemoteG2Connection");

            // pokud je definováno spojení mezi serverem a core a zaroven nejsem evrovio.exe,
            // tak prenos nepouzivej - jsem v core procesu a isCore = true
            // a pokud tohle neplati a neni ani CacheDirect config, pouzij MsmActivate
            var result = !isCore && !string.IsNullOrWhiteSpace(remoteG2Connection)
                             ? CacheConnectionType.OverEvrovio
                             : (!string.IsNullOrWhiteSpace(cachedirect)
                                    ? CacheConnectionType.CacheDirect
                                    : CacheConnectionType.MsmAtvivate);
            Trace.WriteLineIf(ssIntfDebug.Enabled, String.Format("[{3}]|-DetermineCacheConnectionType|{0}|{1}|{2}", DateTime.Now.ToString("o"), cachedirect, result, ssIntfDebug.DisplayName));
            return result;
        }
    }
}
