/*
 * A disposable connection whose one operation updates a named database's manifest with a comment.
 */
namespace valvivex.servermanager
{
	public interface IEvroVioPostgresMainDbConnection : System.IDisposable
	{
		void UpdateManifest (string dbName, string comment);
	}
}
