/*
 * What the out-of-process COM server EBooking.ComStarter64 (EBooking64) calls on the client-side
 * EBooking.ComStarter it creates in its own process; every call arrives on the WPF dispatcher thread.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;

namespace EBooking
{
    public interface IEBookingComStarter
    {
        /// <summary>
        /// G2SharedCore keeps a ComMsmHandle and a G2ExtendedInfo of the same types, a plain object
        /// and a string.
        /// </summary>
        object ComDpHandle { get; set; }
        object ComMsmHandle { get; set; }
        string G2ExtendedInfo { get; set; }

        void Activate();
        void CancelAppointment(string appointmentIdString, object user);
        void Close();
        void DpJson(string json);
        IObservable<string> GetG2CreatePatientObsSharp();
        /// <summary>
        /// A host function request goes in as a function name with its XML definition, and the XML
        /// answers come back as an observable sequence rather than as one return value.
        /// </summary>
        IObservable<XmlElement> GetG2FuncObserverSharp(string func, XmlElement funcDef);
        IObservable<string> GetG2OpenPatientObsSharp();
        IObservable<string> GetG2OpenPatientPersonalDataObsSharp();
        /// <summary>
        /// These methods return void, so data moving across the call travels in the COM IStream
        /// arguments that the caller supplies.
        /// </summary>
        void GetPatientToCreate(string appId, IStream newPatientStream);
        void ImportDataFromAIS(string dbId, IStream g2Data);
        void Init(string appType, string netType);
        void Initialize(XmlElement initializeDoc);
        void Login(string userId);
        /// <summary>
        /// The last three arguments are strings that default to null, so a caller may pass only the
        /// first five; the date and time arrive here as text.
        /// </summary>
        void Open(int userId, int g2CalenId, bool isWorkUnit, int pacId, string activity, string datetime = null, string appointmentId = null, string calendarId = null);
        void SetAlcatrazService(object alcatrazService);
        void SetPacToApp(string appId, string pacId);
        void WaitListTodayClose(string frontaId);
        void WaitListTodayFetch(string frontaId, IStream resultStream, int timeoutMs);
        void WaitListTodayOpen(string frontaId, int zamid, int period);
    }
}
