/*
 * Lists the public property names of an object's runtime type, either bare as table columns or
 * prefixed with "@" as parameter names.
 */
namespace EBookingServer
{
    using System.Linq;
    using System.Reflection;

    class DbTypesHelper
    {
        public static string[] GetPropertyDescription<T>(T dbType)
        {
            return getPropertiesInternal<T>(dbType)
                .Select(pi => "@" + pi).ToArray();
        }

        public static string[] GetTableDescription<T>(T dbType)
        {
            return getPropertiesInternal<T>(dbType);
        }

        private static string[] getPropertiesInternal<T>(T dbType)
        {
            // Reads the runtime type, not T, so a derived instance lists its own extra properties,
            // and a null argument throws.
            var pis = dbType.GetType().GetProperties();
            return pis.Select(pi => pi.Name).ToArray();
        }
    }
}
