/*
 * Exposes the fields of one XML element as typed values, querying the element again on every
 * property read. Nothing is cached, so later edits to the element show up on the next read. Each
 * getter selects the first text node of the child element named like the property, trims it and,
 * for typed fields, parses it. Missing or unparsable values never throw from a getter: strings
 * come back null, integers -1, the workplace id null, the flag false and the Guid Guid.Empty.
 */
using System;
using System.Xml;

namespace EBooking
{
    class OpenStructWrapper: IOpenStruct2
    {
        /// <summary>
        /// The element passed to the constructor; every getter queries relative to it, so it must
        /// not be null when a property is read.
        /// </summary>
        System.Xml.XmlElement xmlElement;

        public OpenStructWrapper( System.Xml.XmlElement element )
        {
            this.xmlElement = element;
        }

        #region IOpenStruct2

        public String Activity
        {
            get
            {
                // The text() step finds nothing in an empty element such as <Activity/>, so the
                // null check covers both a missing child and one without text.
                var node = this.xmlElement.SelectSingleNode( "Activity/text()" );
                if ( node == null )
                    return null;
                return node.Value.Trim();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public String AppointmentId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "AppointmentId/text()" );
                if ( node == null )
                    return null;
                return node.Value.Trim();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public String AuthUserId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "AuthUserId/text()" );
                if ( node == null )
                    return null;
                return node.Value.Trim();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public String CalendarId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "CalendarId/text()" );
                if ( node == null )
                    return null;
                return node.Value.Trim();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public String Datetime
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "Datetime/text()" );
                if ( node == null )
                    return null;
                return node.Value.Trim();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Int32 G2CalenId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "G2CalenId/text()" );
                Int32 result;
                // Example: <G2CalenId> 17 </G2CalenId> trims to 17; an empty or non-numeric value
                // such as "abc" falls through to -1, which a caller cannot tell apart from a
                // stored -1.
                if ( node != null && Int32.TryParse( node.Value.Trim(), out result ) )
                    return result;
                return -1;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public System.Guid Guid_ZZ
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "Guid_ZZ/text()" );
                Guid result;
                // Guid.TryParse accepts the standard hyphenated and braced formats; anything else,
                // or no text at all, gives Guid.Empty.
                if ( node != null && Guid.TryParse( node.Value.Trim(), out result ) )
                    return result;
                return Guid.Empty;
            }
        }

        public Boolean IsWorkUnit
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "IsWorkUnit/text()" );
                Boolean result;
                // Boolean.TryParse accepts only "True" or "False" in any letter case, so a value
                // of "1" or "yes" reads as false, the same as a missing element.
                if ( node != null && Boolean.TryParse( node.Value.Trim(), out result ) )
                    return result;
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Int32 PacId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "PacId/text()" );
                Int32 result;
                if ( node != null && Int32.TryParse( node.Value.Trim(), out result ) )
                    return result;
                return -1;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Int32 UserId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "UserId/text()" );
                Int32 result;
                if ( node != null && Int32.TryParse( node.Value.Trim(), out result ) )
                    return result;
                return -1;
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public Int32? WorkplaceId
        {
            get
            {
                var node = this.xmlElement.SelectSingleNode( "WorkplaceId/text()" );
                // Unlike the other integer fields, a missing or unparsable value gives null rather
                // than -1, so a stored 0 and an absent value stay distinguishable.
                Int32 result = 0;
                if ( node != null && Int32.TryParse( node.Value.Trim(), out result ) )
                    return result;
                return null;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion IOpenStruct2

    }

}
