/*
 * Holds one database name together with its parsed XML description. The AIS type and URL are read
 * again from the XML through DatabaseAisInfoHelper on every property access, and the id is derived
 * from the name.
 */
namespace altetro
{
	using valvivex.lib;
	using System;
	using System.Diagnostics;

	public class DatabaseAisInfoDb : IDatabaseAisInfo
	{

		private readonly string dbName;

		private readonly System.Xml.XmlDocument doc;

		public DatabaseAisInfoDb(string dbName,
			string xml)
		{
			this.dbName = dbName;

			this.doc = new System.Xml.XmlDocument();
			// Turns off external resolution so that loading fetches no referenced DTDs; malformed
			// XML makes LoadXml, and so the constructor, throw.
			this.doc.XmlResolver = null;
			this.doc.LoadXml(xml);
		}

		public string AisType
		{
			get
			{
				return DatabaseAisInfoHelper.GetAisType(this.doc);
			}
		}

		public Uri AisUrl
		{
			get
			{
				return DatabaseAisInfoHelper.GetAisUrl(this.doc);
			}
		}

		public Guid Dbid
		{
			get
			{
				return DatabaseAisInfoHelper.DbName2DbId(this.dbName);
			}
		}

		public string DbName
		{
			get
			{
				return this.dbName;
			}
		}

		public System.Xml.XmlDocument Doc
		{
			get
			{
				return this.doc;
			}
		}

		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DatabaseAisInfoDb).Name.ToLowerInvariant()
			, string.Concat("Protokoluje rozhranni ", typeof(DatabaseAisInfoDb).ToString())
			, "1"
			);
	}
}
