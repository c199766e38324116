using System.Linq;

namespace EBooking
{
  public class G2Func
  {
    /// <summary>
    /// dump data from windows client to server
    /// </summary>
    public const string DumpIn = "DumpIn";

    /// <summary>
    /// AIS Information
    /// </summary>
    public const string EServInf = "EServInf";

    /// <summary>
    /// get all active patients
    /// </summary>
    public const string GetPacI = "GetPacI";

    /// <summary>
    /// Slouží k získávání části pacientů
    /// </summary>
    public const string GetPacs = "GetPacs";


    /// <summary>
    /// get all users (for eg. configuration)
    /// </summary>
    public const string GetUsers = "GetUsers";

    /// <summary>
    /// log append changes
    /// </summary>
    public const string LogAppCh = "LogAppCh";

    /// <summary>
    /// logging
    /// </summary>
    public const string LogEvent = "LogEvent";

    /// <summary>
    /// MapUser is used for mapping user between EBooking and AIS-G2
    /// </summary>
    public const string MapUser = "MapUser";

    /// <summary>
    /// MapUsrAV is used for AppVisual
    /// </summary>
    public const string MapUsrAV = "MapUsrAV";

    /// <summary>
    /// MapUsrE is used for users from EBooking
    /// </summary>
    public const string MapUsrE = "MapUsrE";

    /// <summary>
    /// test
    /// </summary>
    public const string Test = "Test";

    /// <summary>
    /// user configuration
    /// </summary>
    public const string UConf = "UConf";

    /// <summary>
    /// validate appointment
    /// </summary>
    public const string ValidApp = "ValidApp";
  }
}
