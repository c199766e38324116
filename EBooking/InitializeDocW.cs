/*
 * Wraps the startup initialization XML element and reads each setting from it on demand, trimming
 * text and turning blank or unparsable values into null or Guid.Empty. The manifest, server name
 * and server port are required: their getters throw ArgumentException when absent unless
 * noExceptions is set. ToString sets that flag for one formatting call, so a full diagnostic line
 * can be built from an incomplete document without throwing, with the connection string masked.
 * The constructor only stores the element and traces entry and exit.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.ServiceModel;
using EBooking.PCDR;
using System.Diagnostics;


namespace EBooking
{
    class InitializeDocW: IInitializeDoc, IEmessageInitStruct, IEMessageUrlResolver
    {
        /// <summary>
        /// Trace switch named after the lowercased class name with a default value of "1", so
        /// tracing is on unless the application configuration turns the switch off.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch( typeof( InitializeDocW ).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof( InitializeDocW ).ToString(), "1" );

        /// <summary>
        /// When true, the required-setting getters return null instead of throwing; within this
        /// class only ToString sets it.
        /// </summary>
        private Boolean noExceptions = false;
        private System.Xml.XmlElement element;

        public InitializeDocW( System.Xml.XmlElement initializeDoc )
        {
            Trace.WriteLineIf( InitializeDocW.ssIntf.Enabled, string.Format( "[{0}]|+InitializeDocW|{1}|{2}", InitializeDocW.ssIntf.DisplayName, DateTime.Now.ToString( "o" ), initializeDoc != null ? initializeDoc.Name : "<null>" ) );
            this.element = initializeDoc;
            Trace.WriteLineIf( InitializeDocW.ssIntf.Enabled, string.Format( "[{0}]|-InitializeDocW|{1}", InitializeDocW.ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
        }

        #region IInitializeDoc

        public System.Guid AisDbid
        {
            get
            {
                var node = this.element.SelectSingleNode( "AisDbid" );
                Guid result;
                if ( node == null || String.IsNullOrWhiteSpace( node.InnerText ) || ! Guid.TryParse( node.InnerText.Trim(), out result ) )
                    return Guid.Empty;
                return result;
            }
        }
        public String AisType
        {
            get
            {
                // AisType and AisUrl are read from inside the aisDb element, the same element
                // Manifest returns; AisType is returned without trimming.
                var node = this.element.SelectSingleNode( "aisDb/aisType" );
                return node != null && node.InnerText != null ? node.InnerText : null;
            }
        }
        public String AisUrl
        {
            get
            {
                var node = this.element.SelectSingleNode( "aisDb/aisUrl" );
                return node != null && node.InnerText != null ? node.InnerText.Trim() : null;
            }
        }
        public String ConnectionString
        {
            get
            {
                var node = this.element.SelectSingleNode( "ConnectionString" );
                return node != null && node.InnerText != null ? node.InnerText.Trim() : null;
            }
        }
        public String G2SharedFolderRootDir
        {
            get
            {
                var node = this.element.SelectSingleNode( "G2SharedFolderRootDir" );
                return node != null && node.InnerText != null ? node.InnerText.Trim() : null;
            }
        }
        public System.Xml.XmlElement Manifest
        {
            get
            {
                var node = this.element.SelectSingleNode( "aisDb" ) as System.Xml.XmlElement;
                if ( node == null )
                {
                    if ( this.noExceptions )
                        return null;
                    throw new ArgumentException( string.Format( "V initializeDoc není uveden Manifest, tedy element aisDb" ) );
                }
                return node;
            }
        }
        public String NetType
        {
            get
            {
                var node = this.element.SelectSingleNode( "NetType" );
                Int32 nyto;
                // The value is only validated as an integer and then returned as its trimmed text,
                // so " 2 " gives "2" and "x2" gives null.
                if ( node == null || String.IsNullOrWhiteSpace( node.InnerText ) || ! int.TryParse( node.InnerText.Trim(), out nyto ) )
                    return null;
                return node.InnerText.Trim();
            }
        }
        public String ServerName
        {
            get
            {
                String result = null;
                var node = this.element.SelectSingleNode( "ServerName" );
                // A missing or blank ServerName is not yet an error: the name is resolved from
                // AisType by PcdrProductDeployHelper, and only a blank result from there throws
                // or, under noExceptions, yields null.
                if ( node == null || String.IsNullOrWhiteSpace( node.InnerText ) )
                {
                    result = PcdrProductDeployHelper.ResolveServerName( AisType, null );
                    if ( String.IsNullOrWhiteSpace( result ) )
                    {
                        if ( this.noExceptions )
                            return null;
                        throw new ArgumentException( string.Format( "V initializeDoc není uveden ServerName nebo je špatně naformátovaný" ) );
                    }
                }
                else
                    result = node.InnerText.Trim();
                return result;
            }
        }
        public String ServerPort
        {
            get
            {
                var node = this.element.SelectSingleNode( "ServerPort" );
                // The port is only checked for being non-blank and is returned as text; no numeric
                // validation happens here.
                if ( node == null || String.IsNullOrWhiteSpace( node.InnerText ) )
                {
                    if ( this.noExceptions )
                        return null;
                    throw new ArgumentException( string.Format( "V initializeDoc není uveden ServerPort nebo je špatně naformátovaný" ) );
                }
                return node.InnerText.Trim();
            }
        }

        #endregion

        public override String ToString()
        {
            {
                // Setting the flag first makes ServerName, ServerPort and Manifest yield null,
                // printed as "<null>", instead of throwing while the line is built; it is cleared
                // before returning so normal reads still enforce the required settings.
                this.noExceptions = true;
                var result = string.Format( "InitializeDocW|AisDbid:{0}|AisType:{1}|AisUrl:{2}|ConnectionString:{3}|G2SharedFolderRootDir:{4}|NetType:{5}|ServerName:{6}|ServerPort:{7}|Manifest:{8}", this.AisDbid, this.AisType != null ? this.AisType : "<null>", this.AisUrl != null ? this.AisUrl : "<null>", this.ConnectionString != null ? "<hidden>" : "<null>", this.G2SharedFolderRootDir != null ? this.G2SharedFolderRootDir : "<null>", this.NetType != null ? this.NetType : "<null>", this.ServerName != null ? this.ServerName : "<null>", this.ServerPort != null ? this.ServerPort : "<null>", this.Manifest != null ? this.Manifest.OuterXml : "<null>" );
                this.noExceptions = false;
                return result;
            }
        }
    }

}
