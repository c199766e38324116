/*
 * Builds an XML backup manifest in memory. The constructor creates the "manifest" root with
 * creation time, version, machine name, backup type and, when a database id is set, its id and
 * generated name, then imports the deploy file if one exists. AddAisSubscription is then called
 * once per AIS database to append its manifest, module maps and update file under a shared
 * "aisDbs" element, and Doc exposes the live document.
 */
using System;
using System.IO;
using System.Xml;
using valvivex.lib.backup;

namespace valvivex.servermanager
{
  public class ManifestCreator
  {
    
    private IManifestCreatorBaseConfig config;
    private XmlDocument doc;

    public ManifestCreator(IManifestCreatorBaseConfig config, altetro.BackupType backupType) : this(config)
    {
      // The chained constructor runs first; this then overwrites the backupType attribute it set
      // from the configuration with the given value in lower case.
      doc.DocumentElement.SetAttribute("backupType", backupType.ToString().ToLowerInvariant());
    }
    public ManifestCreator(IManifestCreatorBaseConfig config) {
      doc = new XmlDocument();
      this.config = config;
      var elm = doc.CreateElement("manifest");
      // Format "s" is a sortable local time with no time zone, e.g. "2024-01-31T14:05:09".
      elm.SetAttribute("createDate", DateTime.Now.ToString("s"));
      elm.SetAttribute("version", GetAlteTroVersion());
      elm.SetAttribute("computerName", Environment.MachineName);
      elm.SetAttribute("backupType", config.BackupType.ToString());
      if (config.DbId.HasValue) {
        // Format "N" writes the id as 32 hex digits with no hyphens.
        elm.SetAttribute("dbid", config.DbId.Value.ToString("N"));
        elm.SetAttribute("dbName", altetro.DatabaseAisInfoHelper.GenerateDbName(config.DbId.Value));
      }
      doc.AppendChild(elm);

      // A missing deploy file is skipped; an existing file that is not valid XML makes Load throw.
      if (File.Exists(config.DeployPath)) {
        var deployDoc = new XmlDocument();
        deployDoc.Load(config.DeployPath);
        var deployNode = doc.ImportNode(deployDoc.DocumentElement, true);
        elm.AppendChild(deployNode);
      }
    }

    public XmlDocument Doc {
      get
      {
        return doc;
      }
    }

    public void AddAisSubscription(Guid dbId, XmlDocument aisManifest)
    {
      var subsElement = Doc.DocumentElement.SelectSingleNode("aisDbs");
      // The "aisDbs" container is created by the first call and reused by later ones.
      if (subsElement == null) { subsElement = Doc.DocumentElement.AppendChild(Doc.CreateElement("aisDbs")); }

      var aisDbElement = (XmlElement)Doc.ImportNode(aisManifest.DocumentElement, true);
      aisDbElement.SetAttribute("dbid", dbId.ToString("N"));

      var moduleElement = Doc.CreateElement("modules");
      var moulesFiles = Directory.GetFiles(config.CoreDir, dbId.ToString("N") + ".*.location");
      foreach (var modFilePath in moulesFiles) {
        var mapElement = Doc.CreateElement("map");
        var dotSplit = Path.GetFileName(modFilePath).Split('.');

        if (dotSplit.Length != 0) {
          var modul = dotSplit[1].ToUpperInvariant();
          mapElement.SetAttribute("modul", modul.ToLowerInvariant());

          var content = File.ReadAllText(modFilePath);

          var modulVer = altetro.DatabaseAisInfoManifestHelper.ExtractModulVersion(modFilePath);
          if (!string.IsNullOrWhiteSpace(modulVer)) {
            mapElement.SetAttribute("version", modulVer);
          }

          var cdata = Doc.CreateCDataSection(content);
          mapElement.AppendChild(cdata);

          moduleElement.AppendChild(mapElement);
        }
      }

      // The update file name uses the default hyphenated id format, unlike the module files, e.g.
      // "<id with hyphens>.cgmup.xml".
      var updatePath = Path.Combine(config.UpdatesDir, string.Format("{0}.cgmup.xml", dbId.ToString()));
      if (File.Exists(updatePath)) {
        var updateDoc = new XmlDocument();
        updateDoc.Load(updatePath);
        var updateNode = Doc.ImportNode(updateDoc.DocumentElement, true);
        aisDbElement.AppendChild(updateNode);
      }


      // Within each database element the update node, when present, comes before the modules
      // element.
      aisDbElement.AppendChild(moduleElement);
      subsElement.AppendChild(aisDbElement);
    }

    public string GetAlteTroVersion()
    {
      return "1";
    }

  }
}
