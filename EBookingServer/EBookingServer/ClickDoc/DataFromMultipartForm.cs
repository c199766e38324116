/*
 * Builds a multipart/form-data request body in memory from text fields and files. Callers add
 * items with AddContent and AddFile, call PrepareData to assemble Data, then read Data or GetData;
 * Data stays null until PrepareData runs. Text fields are written first, then each file under the
 * part name "file" with type application/pdf, then the closing boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EBookingServer.ClickDoc
{
    internal class DataFromMultipartForm : IDisposable
    {
        public DataFromMultipartForm()
        {
        }

        public byte[] Data { get; private set; }
        /// <summary>
        /// Fixed per instance: twelve dashes followed by the current tick count in hex, so ticks of
        /// 255 would give twelve dashes then "ff". The request's Content-Type header must carry
        /// this same value.
        /// </summary>
        public string boundary { get; } =
                        "------------" + DateTime.Now.Ticks.ToString("x");//boundary markers        

        private Dictionary<string, string> contentItems = new Dictionary<string, string>();
        /// <summary>
        /// Both dictionaries are keyed by name or path, so adding the same key twice throws
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, FileStream> fileItems = new Dictionary<string, FileStream>();

        public string GetData()
        {
            return System.Text.Encoding.UTF8.GetString(Data, 0, Data.Length);
        }

        /// <summary>
        /// After Dispose both dictionaries are null, so the add methods and PrepareData can no
        /// longer be called.
        /// </summary>
        public void Dispose()
        {
            contentItems.Clear();
            contentItems = null;
            fileItems.Clear();
            fileItems = null;
        }

        public void AddContent(string key, string value)
        {
            contentItems.Add(key, value);
        }


        /// <summary>
        /// Opens the file only to confirm it exists and is readable, throwing otherwise;
        /// PrepareData reopens it by path, so the file must still exist then.
        /// </summary>
        public void AddFile(string fileName)
        {
            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            fileItems.Add(fileName, stream);
            stream.Close();
        }

        public void PrepareData()
        {
            // Each field part is CRLF, --boundary, CRLF, the disposition header, a blank line,
            // then the value; the leading CRLF also comes before the very first boundary.
            string boundaryContentFormat = "\r\n--" + boundary + "\r\n" +
            "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");
            MemoryStream mem = new MemoryStream();

            foreach (var itm in contentItems)
            {
                string formitem = string.Format(boundaryContentFormat, itm.Key, itm.Value);
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                mem.Write(formitembytes, 0, formitembytes.Length);
            }

            foreach (var itm in fileItems)
            {
                FileStream fStream = new FileStream(itm.Key,
                    FileMode.Open, FileAccess.Read);

                //Write the boundary marker for the beginning of each file
                mem.Write(boundarybytes, 0, boundarybytes.Length);

                string headerTemplate =
                "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n" +
                "Content-Type: application/pdf\r\n\r\n";
                string header =
                    string.Format(headerTemplate, "file",
                        Path.GetFileName(itm.Key));
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                mem.Write(headerbytes, 0, headerbytes.Length);

                // Copies the file in 1024-byte chunks until Read returns 0.
                byte[] bytes = new byte[1024];
                int bytesRead = 0;
                while ((bytesRead = fStream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    mem.Write(bytes, 0, bytesRead);
                }
                fStream.Close();
            }

            //Write the trailer after the last item
            mem.Write(trailer, 0, trailer.Length);

            Data = mem.ToArray();
        }
    }
}
