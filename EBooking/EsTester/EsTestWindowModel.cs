/*
 * Drives a test window for backend custom functions. ExecuteButtonClick sends a function name and
 * JSON through DpApi and turns the reply into result text. It stores that text as EsResult, raises
 * PropertyChanged so bound views refresh, and records the call in CommandHistory. ExecuteShowAdmin
 * calls getEsAdminUrl with the institution id and opens the returned adminurl. ExecuteShowLogs
 * opens every path from GenerateLogFiles in a tail viewer kept beside the running executable, and
 * JsLint re-indents a JSON object line by line.
 */
using EBooking;
using EBooking.EServices;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Xml;

namespace EsTester
{
    /// <summary>
    /// One executed call; equality is by value over Function and Json so the history can skip
    /// repeats.
    /// </summary>
    public class CommandHistoryEntry
    {
        public string Function { get; set; }
        public string Json { get; set; }

        public override bool Equals(object obj)
        {
            bool flag = false;
            var entry = obj as CommandHistoryEntry;
            if (entry != null)
            {
                // string.Equals is ordinal and null-aware, so two entries whose Json are both null
                // still match.
                flag = string.Equals(Function, entry.Function) &&
                       string.Equals(Json, entry.Json);
            }
            return flag;
        }

        public override int GetHashCode()
        {
            // A constant keeps equal entries hashing alike whatever their property values.
            return 0;
        }

        public override string ToString()
        {
            // Function "ping" with Json "{}" gives "ping|{}".
            return $"{Function}|{Json}";
        }
    }

    public class EsTestWindowModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Parent folder of the vitaXPath file; stays null when the constructor gets a blank path.
        /// </summary>
        string cgmlcDir;
        DpApi dpApi;
        string esResult;
        string institutionId;
        /// <summary>
        /// Newest first; observable so bound lists see inserts.
        /// </summary>
        ObservableCollection<CommandHistoryEntry> commandHistory = new ObservableCollection<CommandHistoryEntry>();

        // ctor
        public EsTestWindowModel(DpApi dpApi, string vitaXPath, string institutionId)
        {
            this.dpApi = dpApi;
            if (!string.IsNullOrWhiteSpace(vitaXPath))
            {
                this.cgmlcDir = new FileInfo(vitaXPath).Directory.FullName;
            }
            this.institutionId = institutionId;
        }

        // public
        public event PropertyChangedEventHandler PropertyChanged;

        public System.Collections.ObjectModel.Collection<CommandHistoryEntry> CommandHistory
        {
            get { return this.commandHistory; }
        }

        /// <summary>
        /// Only ExecuteButtonClick changes the backing field, and each change is followed by a
        /// PropertyChanged for EsResult.
        /// </summary>
        public string EsResult
        {
            get
            {
                return this.esResult;
            }
            set
            {
            }
        }

        /// <summary>
        /// Iterator: nothing runs until enumeration. It then yields the DocPortalLog path from this
        /// executable's .config, if that key exists, followed by the last log file under a log,
        /// machine name, user folder chain inside vitaxPath. An empty log folder makes Last throw,
        /// and a missing one makes GetFiles throw, both before the first path comes out.
        /// </summary>
        public static IEnumerable<string> GenerateLogFiles(string vitaxPath)
        {
            var winUser = WindowsIdentity.GetCurrent().Name.Split('\\').Last();

            var logsDir = Path.Combine(vitaxPath, "log", Environment.MachineName, winUser);
            // Picks the file whose lowercased name sorts last.
            var lastFileName = new DirectoryInfo(logsDir).GetFiles()
                .OrderBy(fi => fi.Name.ToLowerInvariant())
                .Last().FullName;

            var currentModulePath = Process.GetCurrentProcess().MainModule.FileName + ".config";
            var currentDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            // Clearing XmlResolver stops the loader from fetching DTDs or external entities.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(currentModulePath);
            // Selects the value attribute of the appSettings entry keyed DocPortalLog; InnerText
            // is that attribute's text.
            var node = doc.SelectSingleNode("/configuration/appSettings/add[@key='DocPortalLog']/@value");
            if (node != null)
            {
                if (Path.IsPathRooted(node.InnerText))
                {
                    yield return node.InnerText;
                }
                else
                {
                    // A relative setting is resolved against the executable's folder, not the
                    // working directory.
                    yield return Path.Combine(currentDir, node.InnerText);
                }
            }

            yield return lastFileName;
        }

        public void Dispose()
        {
        }

        public void ExecuteButtonClick(string function, string json, bool isMsgBoxAllowed = true)
        {
            try
            {
                // Clearing and notifying first removes the previous result from bound views before
                // the synchronous call.
                this.esResult = null;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("EsResult"));
                }
                string actualJson;
                var res = this.dpApi.get_StateCallCustomfunctionSynchronous("host:vitax", function, json, out actualJson);
                System.Diagnostics.Trace.WriteLine("---");
                System.Diagnostics.Trace.WriteLine($"function: {function}");

                var sb = new System.Text.StringBuilder();
                // The result text has a res line and a resultJson line; the same text goes to
                // Trace, EsResult and the message box.
                sb.AppendLine($"res: {res}");
                sb.AppendLine($"resultJson: {actualJson}");
                System.Diagnostics.Trace.WriteLine(sb.ToString());

                var outMessage = sb.ToString();
                this.esResult = outMessage;

                // Reached only when the call returned, so failed calls never enter the history.
                this.addHistoryEntry(function, json);

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("EsResult"));
                }
                // isMsgBoxAllowed silences only this box; the catch branch always shows the
                // exception message.
                if (isMsgBoxAllowed)
                {
                    MessageBox.Show(outMessage);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                // On failure EsResult holds the full exception text, stack included, while the box
                // shows only the message.
                this.esResult = ex.ToString();
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("EsResult"));
                }
                MessageBox.Show(ex.Message.ToString());
            }
        }

        public void ExecuteShowAdmin()
        {
            try
            {
                // Built by concatenation, e.g. id 42 gives {"vxInstitutionUid":"42"}.
                var json = @"{""vxInstitutionUid"":""" + this.institutionId + @"""}";
                string actualJson;
                var res = this.dpApi.get_StateCallCustomfunctionSynchronous("host:vitax", "getEsAdminUrl", json, out actualJson);
                System.Diagnostics.Trace.WriteLine("---");
                System.Diagnostics.Trace.WriteLine($"function: getEsAdminUrl");

                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"res: {res}");
                sb.AppendLine($"resultJson: {actualJson}");
                System.Diagnostics.Trace.WriteLine(sb.ToString());

                var resultJsonObj = JObjectParser.Parse(actualJson);
                var url = resultJsonObj["adminurl"].Value<string>();
                // Process.Start with a URL hands it to the shell's default handler; any failure on
                // the way ends in the error box.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                MessageBox.Show(ex.ToString(), "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ExecuteShowLogs()
        {
            // Each path is quoted and the quoted paths are joined by spaces, e.g. paths a and b
            // give "a" "b". Enumerating here runs GenerateLogFiles, and its exceptions leave this
            // method, which has no catch.
            var fileArguments = string.Join(" ", GenerateLogFiles(this.cgmlcDir)
                .Select(fn => $@"""{fn}""").ToArray());

            var p = new Process();
            // The viewer must sit in the same folder as the running executable.
            var tailexe = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), @"baretail.exe");
            p.StartInfo = new ProcessStartInfo(tailexe, fileArguments);
            p.Start();
            p.Dispose();
        }

        public string[] functions()
        {
            return new string[] { };
        }

        /// <summary>
        /// Lazy: parsing happens on first enumeration, so bad JSON throws there; each indented line
        /// is also traced.
        /// </summary>
        public IEnumerable<string> JsLint(string myText)
        {
            var jsonObj = JObjectParser.Parse(myText);
            var prettyJson = jsonObj.ToString(Newtonsoft.Json.Formatting.Indented);
            using (var r = new StringReader(prettyJson))
            {
                for (string line = null; (line = r.ReadLine()) != null;)
                {
                    Trace.WriteLine(line);
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Contains uses Equals, so a repeated pair keeps its old place instead of moving to the
        /// top; new pairs go in at index 0.
        /// </summary>
        private void addHistoryEntry(string function, string json)
        {
            var item = new CommandHistoryEntry { Function = function, Json = json };
            if (!this.commandHistory.Contains(item))
            {
                this.commandHistory.Insert(0, item);
            }
        }
    }
}
