// Stand-in for the vendor's altetro library: a practice database of the EvroVio PostgreSQL cluster (database "ais<dbid:N>"
// whose database comment is the XML manifest <aisDb><aisType/><aisUrl/>...</aisDb>) and the helpers that read its names and
// manifest. Only the members this product calls.
using System;
using System.Xml;
using valvivex.lib;

namespace altetro
{
    public static class DatabaseAisInfoHelper
    {
        private const string Prefix = "ais";

        public static string GenerateDbName(Guid dbid) => Prefix + dbid.ToString("N");

        public static Guid DbName2DbId(string dbName)
        {
            if (dbName == null || !dbName.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Not a practice database name: " + dbName);
            return Guid.ParseExact(dbName.Substring(Prefix.Length), "N");
        }

        public static string GetAisType(XmlDocument manifest) => Text(manifest, "/aisDb/aisType");

        public static Uri GetAisUrl(XmlDocument manifest)
        {
            string url = Text(manifest, "/aisDb/aisUrl");
            return string.IsNullOrWhiteSpace(url) ? null : new Uri(url);
        }

        private static string Text(XmlDocument doc, string xpath) => doc?.SelectSingleNode(xpath)?.InnerText?.Trim();
    }

    /// <summary>Creates the connections to the practice databases of one cluster.</summary>
    public class PostgresAisDbFactory
    {
        public PostgresAisDbFactory(IEvroVioConfig config)
        {
            this.Config = config;
        }

        public IEvroVioConfig Config { get; }
    }

    public class DatabaseAisInfo : IDatabaseAisInfo
    {
        private DatabaseAisInfo(string dbName, XmlDocument applicationInfo, PostgresAisDbFactory factory)
        {
            this.DbName = dbName;
            this.ApplicationInfo = applicationInfo;
            this.Factory = factory;
            this.Dbid = DatabaseAisInfoHelper.DbName2DbId(dbName);
            this.AisType = DatabaseAisInfoHelper.GetAisType(applicationInfo);
            this.AisUrl = DatabaseAisInfoHelper.GetAisUrl(applicationInfo);
        }

        public string AisType { get; }
        public Uri AisUrl { get; }
        public Guid Dbid { get; }
        public string DbName { get; }
        public XmlDocument ApplicationInfo { get; }
        public PostgresAisDbFactory Factory { get; }

        /// <summary>Reads the manifest of a database found in the cluster; throws where it is no practice database.</summary>
        public static DatabaseAisInfo CreateFromDatabaseAisInfoDb(DatabaseAisInfoDb db, IEvroVioConfig config, PostgresAisDbFactory factory)
        {
            if (db.Doc.DocumentElement == null || db.Doc.DocumentElement.Name != "aisDb")
                throw new InvalidOperationException("Database " + db.DbName + " has no aisDb manifest.");
            return new DatabaseAisInfo(db.DbName, db.Doc, factory);
        }

        public override string ToString() => string.Format("DatabaseAisInfo:{0}|{1}|{2}", Dbid, AisType, AisUrl);
    }
}
