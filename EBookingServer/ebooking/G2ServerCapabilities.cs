using EBookingServer;
using System;
using System.Collections.Generic;

namespace EBooking
{
    public class G2ServerCapabilities
    {
        /// <summary>
        /// Konstrukor s určením databaseAisInfoCatalog
        /// </summary>
        /// <param name="databaseAisInfoCatalog"></param>
        public G2ServerCapabilities(DatabaseAisInfoCatalog  databaseAisInfoCatalog)
        {
            this.databaseAisInfoCatalog = databaseAisInfoCatalog;
        }
        /// <summary>
        /// Nul-constructor
        /// </summary>
        public G2ServerCapabilities()
        {
            this.databaseAisInfoCatalog = null;
        }

        /// <summary>
        /// Položí nebo přepíše v dictionary příslušný fakt, že databáze není schopna procesu.
        ///
        /// </summary>
        /// <param name="dbid"></param>
        /// <param name="methodName"></param>
        public void AddServerToMethodIncapability(Guid dbid, string methodName)
        {
            lock (serverCapabilitiesDictLock)
            {
                if (serverCapabilitiesDict == null)
                {
                    serverCapabilitiesDict = new Dictionary<String, HashSet<Guid>>();
                }
                HashSet<Guid> serverDbIdsCannotMethodHashSet;
                if (!(serverCapabilitiesDict.TryGetValue(methodName, out serverDbIdsCannotMethodHashSet)))
                {
                    serverDbIdsCannotMethodHashSet = new HashSet<Guid>();
                    serverCapabilitiesDict[methodName] = serverDbIdsCannotMethodHashSet;
                }
                if (!(serverDbIdsCannotMethodHashSet.Contains(dbid)))
                {
                    serverDbIdsCannotMethodHashSet.Add(dbid);
                }
            }
        }

        /// <summary>
        /// Je-li v dictionary uložen databaze je neschopná, vrací false.  
        /// Jinak je zatím považován poslední pokus za schopný.
        /// </summary>
        /// <param name="dbid"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public Boolean IsServerCapableOfMethod(Guid dbid, string methodName)
        {
            Boolean result = true;
            lock (serverCapabilitiesDictLock)
            {
                if (serverCapabilitiesDict != null)
                {
                    if (serverCapabilitiesDict.ContainsKey(methodName))
                    {
                        if (serverCapabilitiesDict[methodName].Contains(dbid))
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Zjistí, zda G2 databáze je schopna použít GetAuthUsers.
        /// </summary>
        /// <param name="dbid"></param>
        /// <returns></returns>
        internal Boolean IsMethodGetAuthUsersSupported(Guid dbid)
        {
            String methodName2test = "getauthusers";
            return IsServerCapableOfMethod(dbid, methodName2test);
        }

        /// <summary>
        /// Nastaví definitivně fakt, že databáze není schopna GetAuthUsers.
        /// </summary>
        /// <param name="dbid"></param>
        internal void SetMethodGetAuthUsersNotSupported(Guid dbid)
        {
            Boolean setCapabilityRecord = true;
            if (this.databaseAisInfoCatalog != null)
            {
                valvivex.lib.IDatabaseAisInfo databaseAisInfo = this.databaseAisInfoCatalog.GetDatabaseAisInfoByDbId(dbid);
                if ( databaseAisInfo != null
                     && DATABASE_TYPE_DENTIST.Equals(databaseAisInfo.AisType))
                {
                    System.Diagnostics.Trace.WriteLine("Pro DENTIST+ je GetAuthUsers implementována vždy");
                    setCapabilityRecord = false;
                }

            }

            if (setCapabilityRecord)
            {
                String methodName2test = "getauthusers";
                AddServerToMethodIncapability(dbid, methodName2test);
            }
        }

        private const String DATABASE_TYPE_DENTIST = "DENTIST";

        /// <summary>
        /// Slovník, sdružený, podle pevně daného jména funkce,  z databází, které tu funkci neumějí.
        /// </summary>
        private Dictionary<String, HashSet<Guid>> serverCapabilitiesDict = new Dictionary<String, HashSet<Guid>>();
        private Object serverCapabilitiesDictLock = new object();

        private DatabaseAisInfoCatalog databaseAisInfoCatalog;
    }
}
