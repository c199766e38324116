namespace EBooking
{
    using System.ComponentModel;

    using CalendarCntl.Contract;

    using valvivex.lib.service;


    using cz.valvivex.com.EBooking;

    using EbookingContract;

    using EBooking.EmbededFormsModels;

    using static EBooking.MainWindowModel;

    public interface IPatientConfig
    {
        /// <summary> Gets the ais configuration params.</summary>
        AisConfParams AisConfParams { get; }

        /// <summary> Gets a value indicating whether this object is container plugin.</summary>
        bool IsContainerPlugin { get; }
    }

    /// <summary> This interface has to be implemented by End User of ActivePatientModel</summary>
    public interface IActivePatientModelParent : INotifyPropertyChanged, IPresenceConfig, IPatientSearchNoteConfig
    {
        Patient ActivePatient { get; }

        AbstractPatient ActivePatientAbstract { get; set; }

        /// <summary> Gets the animation time.</summary>
        int AnimationTime { get; }

        CalendarBehaviourModel CalendarBehaviourModel { get; }

        bool IsPatientSummaryEmbededForm { get; }

        MainWindowLayouts MainWindowLayout { get; }

        bool? PatientNote { get; }

        IPatientSearchDataManager PatientSearch { get; }

        /// <summary> Enqueue g2 open patient data request.</summary>
        /// <param name="g2aisId"> Identifier for the g2ais. </param>
        void EnqueueG2OpenPatientDataRequest(string g2aisId);
    }
}
