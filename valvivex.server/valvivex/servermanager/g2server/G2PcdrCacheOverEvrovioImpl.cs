/*
 * Forwards G2 calls as JSON over HTTP to a service on port 12385 under servercore/G2/, identifying
 * the target by a database id, a system type and a URL. Invoke hands the function name and input
 * to internalInvoke, which wraps them in an envelope, posts it to G2Invoke through executePost and
 * parses the reply. The single-URL constructor first resolves the database id: LookupDbid fetches
 * GetAisList once per instance through executeGet and caches it in an AisListWrapper, which scans
 * its entries for the matching type and URL. Each step writes pipe-separated trace lines when the
 * ssIntf switch is on.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EBooking;

namespace valvivex.servermanager.g2server
{
   public class G2PcdrCacheOverEvrovioImpl : IG2Interface2
   {
      /// <summary>
      /// Holds a parsed GetAisList reply and answers id lookups from its aisinfos array.
      /// </summary>
      private class AisListWrapper
      {
         public AisListWrapper( JObject aisListJson )
         {
            this.aisListObject = aisListJson;
         }

         /// <summary>
         /// Walks aisinfos in order and returns the dbid of the first entry whose aistype and
         /// aisurl both equal the arguments. It returns null when the array is absent, is not an
         /// array or has no such entry. An entry that matches but lacks dbid is logged and skipped.
         /// </summary>
         public String LookupDbid( string aisType, string aisUrl )
         {
            String dbid = null;
            JToken jTokenAisInfos;
            if ( this.aisListObject.TryGetValue( "aisinfos", out jTokenAisInfos ) )
            {
               JArray jArrayAisInfos = jTokenAisInfos as JArray;
               if ( jArrayAisInfos != null )
               {
                  // Each element is cast to JObject, so a non-object element throws
                  // InvalidCastException.
                  foreach ( JObject jInfo in jArrayAisInfos )
                  {
                     string thisAisType = null;
                     string thisAisUrl = null;

                     JToken jTokenAisType;
                     if ( jInfo.TryGetValue( "aistype", out jTokenAisType ) && jTokenAisType!=null)
                     {
                        thisAisType = jTokenAisType.ToString( );
                     }
                     else
                     {
                        Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|aistype missing|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), jInfo ) );

                     }
                     JToken jTokenAisUrl;
                     if ( jInfo.TryGetValue( "aisurl", out jTokenAisUrl ) && jTokenAisUrl != null )
                     {
                        thisAisUrl = jTokenAisUrl.ToString( );
                     }
                     else
                     {
                        Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|aisurl missing|{1}|{2}", ssIntf.DisplayName,  DateTime.Now.ToString("o"), jInfo ) );
                     }
                     // A missing field leaves its value null, which never equals a non-null
                     // argument, so that entry cannot match; a null aisType or aisUrl argument
                     // throws NullReferenceException here.
                     if ( aisType.Equals( thisAisType ) && aisUrl.Equals( thisAisUrl ) )
                     {
                        JToken jTokenDbid;
                        if ( jInfo.TryGetValue( "dbid", out jTokenDbid ) && jTokenDbid != null )
                        {
                           dbid = jTokenDbid.ToString( );
                           Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|found dbid|{1}|{2}|{3}|{4}|{5}",ssIntf.DisplayName, DateTime.Now.ToString("o"), aisType, aisUrl, dbid, jInfo ) );
                           break;
                        }
                        else
                        {
                           Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|dbid missing|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), jInfo ) );
                        }
                     }
                  }
               }
            }
            return dbid;
         }

         private JObject aisListObject;
      }

      /// <summary>
      /// Named after the lower-case class name and enabled by default through the "1" value unless
      /// configuration overrides it.
      /// </summary>
      static private BooleanSwitch ssIntf =
            new BooleanSwitch(
               typeof( G2PcdrCacheOverEvrovioImpl ).Name.ToLowerInvariant( ),
               "Protokoluje rozhranni " + typeof( G2PcdrCacheOverEvrovioImpl ).ToString( ), "1" );
      /// <summary>
      /// Milliseconds, so each request may wait up to ten seconds for the request stream or the
      /// response.
      /// </summary>
      private const int timeout = 10000;
      private AisListWrapper aisListWrapper;
      private string aisType;
      private string aisUrl;
      /// <summary>
      /// Sent as 32 hex digits without hyphens through the "N" format.
      /// </summary>
      private Guid dbid;
      /// <summary>
      /// Null selects the loopback address in getUrlAddress.
      /// </summary>
      private string serverName;


      public G2PcdrCacheOverEvrovioImpl( Guid dbid, string aisType, string aisUrl )
      {
         this.dbid = dbid;
         this.aisType = aisType;
         this.aisUrl = aisUrl;
      }

      /// <summary>
      /// Resolves the id over HTTP during construction. Guid.Parse throws when no entry matches,
      /// because the lookup then returns null, or when the text is not a GUID.
      /// </summary>
      public G2PcdrCacheOverEvrovioImpl( string aisUrl )
      {
         this.aisType = this.AisType;
         this.aisUrl = aisUrl;
         string sdbid = this.LookupDbid( this.AisType, aisUrl );
         this.dbid = Guid.Parse( sdbid );
      }

      public string AisType
      {
         get { return "PCDOKTOR"; }
      }

      public void Dispose( )
      {
      }

      public JObject Invoke( string g2Func, JContainer inputJson )
      {
         // The input must be a JSON object; a JArray fails the cast.
         return internalInvoke( this.dbid.ToString("N"), g2Func, ( JObject )inputJson );
      }

      /// <summary>
      /// Joins host, fixed port and path with the command: a null server gives the loopback host,
      /// and the command is appended after the trailing slash.
      /// </summary>
      private static string getUrlAddress( string serverName, string command )
      {
         string urlAdress;
         if ( serverName == null )
         {
            urlAdress = "http://127.0.0.1:12385/servercore/G2/";
         }
         else
         {
            urlAdress = "http://" + serverName + ":12385/servercore/G2/";
         }

         urlAdress += command;
         return urlAdress;
      }

      private string executeGet( String url )
      {
         Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|+SoapPx|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), timeout, url ) );
         string outStream;

         HttpWebRequest httpWebRequestIn = (HttpWebRequest) WebRequest.Create( url );
         // A null proxy sends the request straight to the host instead of through a system proxy.
         httpWebRequestIn.Proxy = null;
         httpWebRequestIn.Timeout = timeout;
         httpWebRequestIn.Method = "GET";
         httpWebRequestIn.ContentType = "application/json; charset=utf-8";

         Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|GetResponse|{1}", ssIntf.DisplayName,  DateTime.Now.ToString("o")) );
         // GetResponse throws WebException for error status codes and timeouts, so callers see
         // failures as exceptions rather than as a body.
         using ( var response = (HttpWebResponse) httpWebRequestIn.GetResponse( ) )
         {
            Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|FileUploaded|{1}", ssIntf.DisplayName,  DateTime.Now.ToString("o")) );
            using ( Stream stream = response.GetResponseStream( ) )
            {
               // The reply is decoded with the charset the server reports in its Content-Type.
               Encoding enc = System.Text.Encoding.GetEncoding( response.CharacterSet );
               using ( StreamReader reader = new StreamReader( stream, enc ) )
               {
                  outStream = reader.ReadToEnd( );
                  Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|outStream|{1}|{2}",ssIntf.DisplayName, DateTime.Now.ToString("o"), outStream ) );
               }
            }
         }
         Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|-SoapPx|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o") ) );

         return outStream;
      }

      private string executePost( String url, string inStream )
      {
         Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|+SoapPx|{1}|{2}|{3}|{4}",ssIntf.DisplayName, DateTime.Now.ToString("o"), timeout, inStream, url ) );
         string outStream;

         HttpWebRequest httpWebRequestIn = (HttpWebRequest) WebRequest.Create( url );
         httpWebRequestIn.Proxy = null;
         httpWebRequestIn.Timeout = timeout;
         httpWebRequestIn.Method = "POST";
         httpWebRequestIn.ContentType = "application/json; charset=utf-8";
         // UTF-8 without a byte order mark; ContentLength counts bytes, not characters, and must
         // be set before the request stream is opened.
         var bytes = new UTF8Encoding( false ).GetBytes( inStream );
         httpWebRequestIn.ContentLength = bytes.Length;

         // Closing the request stream completes the body before GetResponse waits for the reply.
         using ( var stream = httpWebRequestIn.GetRequestStream( ) )
         {
            stream.Write( bytes, 0, bytes.Length );
         }

         Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|GetResponse|{1}", ssIntf.DisplayName,  DateTime.Now.ToString("o")) );
         using ( var response = (HttpWebResponse) httpWebRequestIn.GetResponse( ) )
         {
            Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|FileUploaded|{1}", ssIntf.DisplayName,  DateTime.Now.ToString("o")) );
            using ( Stream stream = response.GetResponseStream( ) )
            {
               Encoding enc = System.Text.Encoding.GetEncoding( response.CharacterSet );
               using ( StreamReader reader = new StreamReader( stream, enc ) )
               {
                  outStream = reader.ReadToEnd( );
                  Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|outStream|{1}|{2}",ssIntf.DisplayName, DateTime.Now.ToString("o"), outStream ) );
               }
            }
         }
         Trace.WriteLineIf( ssIntf.Enabled, String.Format( "[{0}]|-SoapPx|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o") ) );

         return outStream;
      }

      private JObject GetAisListObject( )
      {
         string url = getUrlAddress( this.serverName, "GetAisList" );
         string stream = executeGet( url );
         return JObjectParser.Parse( stream );
      }

      private JObject internalInvoke( string dbid, string g2Func, JObject inputJson )
      {
         // The envelope tells the service which database and system to use, the function to run
         // and its input.
         JObject jObject = new JObject();
         jObject["dbid"] = dbid;
         jObject["aistype"] = this.aisType;
         jObject["aisurl"] = this.aisUrl;
         jObject["func"] = g2Func;
         jObject["input"] = inputJson;

         string url = getUrlAddress( this.serverName, "G2Invoke" );
         String inStream = jObject.ToString( );
         String outStream = executePost( url, inStream );
         JObject result;
         if ( outStream != null )
         {
            result = JObjectParser.Parse( outStream );
         }
         else
         {
            result = null;
         }

         return result;
      }

      /// <summary>
      /// Dohleda dbid nad zaklade typu a url.
      /// </summary>
      /// <param name="aisType">cil hledani</param>
      /// <param name="aisUrl">cil hledani</param>
      /// <returns>dohledane dbid</returns>
      private string LookupDbid( String aisType, String aisUrl )
      {
         // The list is fetched once per instance and reused for later lookups.
         if ( this.aisListWrapper == null )
         {
            JObject aisListObject = GetAisListObject( );
            aisListWrapper = new AisListWrapper( aisListObject );
         }

         return aisListWrapper.LookupDbid( aisType, aisUrl );
      }
   }
}
