/*
 * Collects VEvent objects and serialises them as one iCalendar document, either to a chosen path
 * or to a fresh temporary file. FilePath records the last file written. GetActualFilePath reuses
 * that file while it exists and otherwise writes a new temporary one.
 */
using EbookingContract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace dorvodor
{
    public class VCalendar
    {
        private const string ICS_FILE_NAME = "Kalendář.ics";

        public VCalendar()
        {
            this.Events = new List<VEvent>();
        }

        /// <summary>
        /// Události v kalendáři.
        /// </summary>
        public List<VEvent> Events { get; private set; }
        
        /// <summary>
        /// Cesta k souboru, kam byl vygenerován kalendář.
        /// </summary>
        public string FilePath { get; private set; }
        
        /// <summary>
        /// Vygenerujeme kalendář do zadaného souboru.
        /// </summary>
        /// <param name="icsFilePath">Cesta k souboru</param>
        public void GenerateToICSFile(string icsFilePath)
        {
            // FileMode.Create overwrites an existing file; FilePath is updated only after the
            // write completes without throwing.
            using (StreamWriter sw = new StreamWriter(new FileStream(icsFilePath, FileMode.Create, FileAccess.Write)))
            {
                sw.Write(this.ToString());
                sw.Flush();
            }

            this.FilePath = icsFilePath;
        }
        
        /// <summary>
        /// Vygenerujeme kalendář do temp souboru a nastavíme nebo aktualizujeme Filepath.
        /// </summary>
        public void GenerateToTempICSFile()
        {
            // GetRandomFileName returns a name of eight characters, a dot and three characters.
            // The part before the dot becomes a folder under the temp ics_files directory, so each
            // calendar gets its own folder and the fixed file name can repeat.
            string randomFileName = Path.GetRandomFileName();
            string shortRandomFileName = randomFileName.Substring(0, randomFileName.IndexOf('.'));
            string dirPath = Path.Combine(Path.GetTempPath(), "ics_files", shortRandomFileName);

            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            string filePath = Path.Combine(dirPath, ICS_FILE_NAME);

            this.GenerateToICSFile(filePath);
            this.FilePath = filePath;
        }

        /// <summary>
        /// Vrátí cestu k souboru, kam byl vygenerován kalendář.
        /// </summary>
        /// <returns>Cestu k souboru</returns>
        public string GetActualFilePath()
        {
            string path = string.Empty;

            // File.Exists returns false for a null FilePath, so the first call always writes a
            // temporary file; an existing file is returned as it is, without being rewritten.
            if (File.Exists(this.FilePath))
            {
                path = this.FilePath;
            }
            else
            {
                this.GenerateToTempICSFile();
                path = this.FilePath;
            }

            return path;
        }

        /// <summary>
        /// The header lines come first, then each event's block on its own line; the final END line
        /// carries no line break.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("PRODID:-//VALVIVEX");
            sb.AppendLine("VERSION:2.0");
            sb.AppendLine("METHOD:PUBLISH");

            foreach (VEvent eventItem in this.Events)
            {
                sb.AppendLine(eventItem.ToString());
            }

            sb.Append("END:VCALENDAR");

            return sb.ToString();
        }
    }
}
