/*
 * Connector contract whose members all return int and follow get_ naming. Init members set
 * database paths, flags, host information, object state flags and supported host action objects,
 * and get_StartVitaX starts with a path and a login JSON. State members begin an object state, set
 * its properties and parent by an int stateId, commit it, and call plugin or custom functions.
 */
namespace EBooking.EServices
{
    public interface IDpConnector
    {
        #region Public Properties

        int InitDone { get; }

        int InitHostShutdown { get; }

        int InitSetHostAPI { get; }

        #endregion

        #region Public Methods and Operators

        int get_InitSetDbPath(string binaryPath, string globalFixPath, string globalVariablePath, string localPath, string dllName, int ver);

        int get_InitSetFlags(int flags);

        int get_InitSetHostinformation(string key, string value);

        int get_InitSetObjectstateFlags(string objectName, int flags);

        int get_InitSetSupportedHostactionObjects(string objectName);

        int get_StartVitaX(string vitaxPath, string loginJson);

        int get_StateBeginObjectState(string objectName, string objectId, string stateName, int actionId);

        /// <summary>
        /// Result data comes back through the out returnParamJson, while hwndParent, xml and
        /// maxStartTimeout travel alongside the input JSON.
        /// </summary>
        int get_StateCallCustomfunctionSynchronous(string plugin, string function, string paramJson, out string returnParamJson, int hwndParent, object xml, int maxStartTimeout);

        /// <summary>
        /// Takes seven input strings p0 to p6 and seven ref strings o0 to o6, so C# callers must
        /// pass an assigned variable for every output slot, even unused ones.
        /// </summary>
        int get_StateCallPluginFunction(string plagin, string function, bool synchronous, string p0, string p1, string p2, string p3, string p4, string p5, string p6, ref string o0, ref string o1, ref string o2, ref string o3, ref string o4, ref string o5, ref string o6);

        int get_StateCommitObjectState(int stateId);

        int get_StateSetObjectProperty(int stateId, string property, string value);

        int get_StateSetParentObject(int stateID, string parentObjectName, string parentObjekctID);

        #endregion
    }
}
