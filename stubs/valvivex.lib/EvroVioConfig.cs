// Stand-in for the vendor's valvivex.lib EvroVio configuration and its service container: where the EvroVio installation lives
// and how its PostgreSQL cluster is reached, read from the application settings (EvroVioRoot, PostgresPort, PostgresSuperUser).
using System;
using System.Configuration;
using System.IO;

namespace valvivex.lib
{
    public interface IEvroVioConfig
    {
        string ResolveEvroVioRootDir();
        int ResolvePostgressPort();
        string GetPostgresSuperUserName();
    }

    public interface IEvroVioConfig2 : IEvroVioConfig
    {
    }

    public class EvroVioConfig : IEvroVioConfig2
    {
        public const int DefaultPostgresPort = 12379;

        // The services run from <root>\bin\<product>\, so without a setting the root is two levels above the program's folder.
        public string ResolveEvroVioRootDir()
        {
            string root = ConfigurationManager.AppSettings["EvroVioRoot"];
            if (string.IsNullOrWhiteSpace(root))
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
                root = (dir.Parent?.Parent ?? dir.Parent ?? dir).FullName;
            }
            return root;
        }

        public int ResolvePostgressPort()
        {
            return int.TryParse(ConfigurationManager.AppSettings["PostgresPort"], out int port) ? port : DefaultPostgresPort;
        }

        public string GetPostgresSuperUserName()
        {
            string user = ConfigurationManager.AppSettings["PostgresSuperUser"];
            return string.IsNullOrWhiteSpace(user) ? "ebooking" : user;
        }

        public override string ToString() => $"EvroVioConfig:{ResolveEvroVioRootDir()}|{ResolvePostgressPort()}";
    }

    public partial class ValvivexContainer
    {
        public T Resolve<T>()
        {
            if (tryResolveRegistered(out T registered)) return registered;
            if (typeof(T).IsAssignableFrom(typeof(EvroVioConfig)))
            {
                return (T)(object)new EvroVioConfig();
            }
            throw new InvalidOperationException("ValvivexContainer: no registration for " + typeof(T).FullName);
        }
    }
}
