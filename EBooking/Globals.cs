/*
 * Returns the running assembly's version, either from its AssemblyName or by taking the text after
 * '=' in the second comma-separated part of the assembly's full name.
 */
using System.Reflection;
using System.Diagnostics;


namespace EBooking
{
    public class Globals
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch( typeof( Globals ).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof( Globals ).ToString(), "1" );


        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string getAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().FullName.Split( new char[ 1 ] { ',' } )[ 1 ].Split( new char[ 1 ] { '=' } )[ 1 ];
        }
    }

}
