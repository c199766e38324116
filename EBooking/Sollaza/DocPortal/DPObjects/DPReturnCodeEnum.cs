namespace Sollaza.DocPortal.DPObjects
{
    using System;

    public enum DPReturnCodeEnum
    { 
            /// <summary>
            ///No error is in force.
            /// Error code
            /// </summary>
            DP_NO_ERROR = 0, 
            /// <summary>
            ///General error
            /// </summary>
            DP_ERROR = -1, 
            /// <summary>
            ///Initialization already performed
            /// </summary>
            DP_ALREADY_INITIALIZED = -2, 
            /// <summary>
            ///Access to a G2 function failed
            /// </summary>
            DP_HOSTAPI_ERROR = -3, 
            /// <summary>
            ///No file or directory path was specified
            /// </summary>
            DP_MISSING_PATH = -4, 
            /// <summary>
            ///Object class name unknown
            /// </summary>
            DP_OBJECT_NAME_UNKNOWN = -5, 
            /// <summary>
            ///Unknown StateID of an ObjectID
            /// </summary>
            DP_OBJECT_STATEID_UNKNOWN = -6, 
            /// <summary>
            ///The user function belongs to an unknown plugin
            /// </summary>
            DP_USER_FUNCTION_PLUGIN_UNKNOWN = -7, 
            /// <summary>
            ///Unknown user function
            /// </summary>
            DP_USER_FUNCTION_UNKNOWN = -8, 
            /// <summary>
            ///Execution of a user function results in an error
            /// </summary>
            DP_USER_FUNCTION_ERROR = -9, 
            /// <summary>
            ///Unable to load a user function
            /// </summary>
            DP_USER_FUNCTION_COULDNT_LOAD = -10, 
            /// <summary>
            ///Running a user function has exceeded the limited time.
            /// </summary>
            DP_USER_FUNCTION_TIMEOUT = -11, 
            /// <summary>
            ///The user function is no longer available for use.
            /// </summary>
            DP_USER_FUNCTION_DISABLED = -12, 
            /// <summary>
            ///Unable to store specific data in the G2 API.
            /// </summary>
            DP_HOSTREGISTRY_FAILED = -13, 
            /// <summary>
            ///The plugin returns a specified error code from the Plugin_Load command.
            /// </summary>
            DP_PLUGIN_ERROR = -14, 
            /// <summary>
            ///Initialization of the plugin during load failed.
            /// </summary>
            DP_PLUGIN_INIT_ERROR = -15, 
            /// <summary>
            ///DPObjects not initialized yet
            /// </summary>
            DP_NOT_YET_INITIALIZED = -16, 
            /// <summary>
            ///Initialization failed
            /// </summary>
            DP_INIT_FAILED = -17, 
            /// <summary>
            ///Server does not response, but is writed as running
            /// </summary>
            DP_SERVER_DONT_ANSWER = -18, 
            /// <summary>
            ///Server is not runing
            /// </summary>
            DP_SERVER_NOT_RUNNING = -19, 
            /// <summary>
            ///Connector canceled initializing of DP Objects.
            /// </summary>
            DP_CONNECTOR_INIT_ABORT = -20, 
            /// <summary>
            ///The required collection is unknown
            /// </summary>
            DP_COLLECTION_UNKNOWN = -21, 
            /// <summary>
            ///The required collection is in a different form.
            /// </summary>
            DP_COLLECTION_WRONG_TYPE = -22, 
            /// <summary>
            ///The required collection contains a different number of entries.
            /// </summary>
            DP_COLLECTION_WRONG_ENTRY_COUNT = -23, 
    }
}
