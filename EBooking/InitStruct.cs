/*
 * Carries start-up parameters as a plain property bag implementing both IInitStruct and
 * IEmessageInitStruct, so one instance serves either interface; nothing is validated or parsed.
 */
using EBooking;

namespace EBooking
{
    public class InitStruct : IInitStruct, IEmessageInitStruct
    {
        public string AisType { get; set; }
        public string AisUrl { get; set; }
        public string Certificate { get; set; }
        public string G2SharedFolderRootDir { get; set; }
        public string Key { get; set; }
        public IInitModule[] Modules { get; set; }
        public string[] Products { get; set; }
        public string Serial { get; set; }
        public string ServerName { get; set; }
        public string ServerPort { get; set; }
    }
}
