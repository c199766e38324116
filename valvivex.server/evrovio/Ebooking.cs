namespace evrovio
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using InterSystems.Data.CacheClient;
  using InterSystems.Data.CacheClient.ObjBind.MetaInfo;
  using InterSystems.Data.CacheTypes;

  using CacheType = InterSystems.Data.CacheTypes;
  using PropertyInfo = InterSystems.Data.CacheClient.ObjBind.MetaInfo.PropertyInfo;

  public class Ebooking : CacheSerialObject
  {
    #region Class structural members

    /// <summary>
    /// raw checksum
    /// </summary>
    public const Int64 ClassCheckSum = 5120;

    /// <summary>
    /// name to be used for invoking methods and queries from the server
    /// </summary>
    public const string ServerClassName = "evrovio.Ebooking";

    /// <summary>
    /// static meta data initialization
    /// </summary>
    private static Dictionary<string, int> CheckSumMethodDict = new Dictionary<string, int>(1);

    /// <summary>
    /// static meta data initialization
    /// </summary>
    private static Dictionary<string, int> CheckSumQueryDict = new Dictionary<string, int>(0);

    /// <summary>
    /// static meta data initialization
    /// </summary>
    private static List<PropertyInfo> PropertyInfoColn = new List<PropertyInfo>(0);

    /// <summary>
    /// meta info for all properties, including the inherited ones
    /// </summary>
    private static List<PropertyInfo> AllPropertiesInfoColn;

    /// <summary>
    /// Add server runtime class names used by the current RuntimeMetaInfo to runtimeObjList
    /// </summary>
    /// <param name="list">list of server runtime class names used by the current RuntimeMetaInfo</param>
    public static void AddToRuntimeMetaInfoClassList(List<string> list)
    {
      list.Add(ServerClassName);
    }

    /// <summary>
    /// invokes an actual server class method
    /// </summary>
    /// <param name="conn">CacheConnection object to be used in invocation</param>
              /// <param name="FUNC">server class method argument</param>
            /// <param name="URL">server class method argument</param>
            /// <param name="CERT">server class method argument</param>
            /// <param name="IN2">server class method argument</param>
            /// <param name="OUT2">server class method argument</param>
        /// <returns>value returned by the server related method</returns>
    public static System.String INVOKE(CacheConnection conn,System.String FUNC,System.String URL,System.String CERT,System.String IN2,ref System.String OUT2)
    {
      try
      {
        System.Threading.Monitor.Enter(conn);
        conn.GeneratedAssembly = MethodInfo.GetCurrentMethod().DeclaringType.Assembly;

        CacheMethodSignature methSignature = conn.GetMtdSignature();

        try
        {
          methSignature.SetReturnType(conn, ClientTypeId.tString);

          methSignature.Add(FUNC, false);
          methSignature.Add(URL, false);
          methSignature.Add(CERT, false);
          methSignature.Add(IN2, false);
          methSignature.Add(OUT2, true);

          CacheObject.RunClassMethodS(conn, ServerClassName, "INVOKE", methSignature);

          OUT2 = ((CacheStringArgument)methSignature.Arguments[4]).Value;

          return ((CacheStringReturnValue)methSignature.ReturnValue).Value;
        }
        finally
        {
          methSignature.Clear();
          conn.PostProcessing();
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(conn);
      }
    }

    /// <summary>
    /// invokes meta info validation on the server side
    /// </summary>
    /// <param name="conn">CacheConnection object to be used in invocation</param>
    public static void ValidateRuntimeMetaInfo(CacheConnection conn)
    {
      GenRuntimeClassDef GenRuntimeClassDef;

      GenRuntimeClassDef = conn.GetGenRuntimeClassDef(ServerClassName);
      GenRuntimeClassDef.Validate(Ebooking.ClassCheckSum,PropertyInfoColn, CheckSumMethodDict, CheckSumQueryDict, GetAllPropertiesInfoColn());
    }

    #endregion

    #region Instance structural members

    /// <summary>
    /// wrapper of static method AddToRuntimeMetaInfoClassList() specialized for this class
    /// </summary>
    /// <param name="list">list of server runtime class names used by the current RuntimeMetaInfo</param>
    public override void AddToRuntimeMetaInfoClassListWrapper(List<string> list)
    {
      Ebooking.AddToRuntimeMetaInfoClassList(list);
    }

    /// <summary>
    /// returns the server name of this class
    /// </summary>
    /// <returns>top level server class name </returns>
    public override string ClassServerName()
    {
      return ServerClassName;
    }

    /// <summary>
    /// returns a boolean that indicates whether the class is based one of the standard Cache server classes
    /// </summary>
    /// <returns>boolean that indicates whether the class is client generated</returns>
    public override Boolean IsClassGeneratedImpl()
    {
      return true;
    }

    /// <summary>
    /// wrapper of static method ValidateRuntimeMetaInfo() specialized for this class
    /// </summary>
    /// <param name="conn">CacheConnection object to be used in invocation</param>
    public override void ValidateRuntimeMetaInfoWrapper(CacheConnection conn)
    {
      Ebooking.ValidateRuntimeMetaInfo(conn);
    }

    /// <summary>
    /// returns the list of meta info for all properties, including the inherited ones
    /// </summary>
    /// <returns>list of PropertyInfo relative to all properties for this class</returns>
    protected static List<PropertyInfo> GetAllPropertiesInfoColn()
    {
       if (AllPropertiesInfoColn != null)
       {
         return AllPropertiesInfoColn;
       }
       
      
      AllPropertiesInfoColn = new List<PropertyInfo>(PropertyInfoColn);
      return AllPropertiesInfoColn;
    }

    /// <summary>
    /// Standard constructor for client side created objects
    /// </summary>
    public Ebooking()
      : base()
    {
      return;
    }
    #endregion
  }
}
