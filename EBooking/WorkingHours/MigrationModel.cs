/*
 * Runs the working-hours migration behind a progress-bar model and turns the outcome into a result
 * text. StartTask calls the data manager on a worker task. A timeout is not treated as failure;
 * instead the code polls the migration state until it clears or two minutes pass. Results are
 * stored only on the dispatcher thread set by Init, so Init must be called before StartTask. After
 * the results are stored, TaskFinished and then a ResultText change are raised.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using cz.valvivex.com.EBooking;
using System.Windows.Threading;
using EBooking.WorkingHours;
using System.Diagnostics;

namespace EBooking.WorkingHours
{
    public class MigrationModel : IProgressBarModel, INotifyPropertyChanged
    {
        #region Fields

        IMigrationModelDatamanager datamanager;
        Dispatcher dispatcher;

        Task migrationTask;
        WorkingHoursInfo _workingHoursInfo = null;
        bool _migrationFailed = false;

        #endregion Fields

        #region Constructors

        public MigrationModel(IMigrationModelDatamanager parent)
        {
            datamanager = parent;
        }

        #endregion Constructors

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler TaskFinished;

        public bool CloseAfterFinish { get { return false; } }

        /// <summary>
        /// Null whenever the migration call threw, including the timeout path, even when polling
        /// later succeeds.
        /// </summary>
        public ValidationResponse MigrationResult { get; private set; }

        [Bindable(true)]
        public string ResultText
        {
            // A failure flag or an invalid response gives the failure text. Otherwise, the
            // rule-update text is returned if the working-hours info has at least one
            // "invalidrule" node, and the success text if not. Before StartTask finishes, all
            // inputs are at their defaults, so the success text is returned.
            get
            {
                string text = "Aktualizace proběhla úspěšně.";

                if (this._migrationFailed || (this.MigrationResult != null && !this.MigrationResult.IsValid))
                {
                    text = "Aktualizace pracovní doby se nezdařila. Prosím, kontaktujte linku podpory 555 000 123.";
                    return text;
                }

                if (this._workingHoursInfo != null &&
                    this._workingHoursInfo.EsInvalidRules != null
                    && this._workingHoursInfo.EsInvalidRules.SelectNodes("invalidrule").Count > 0)
                {
                    text = "Pro správnou funkci eSERVICES je potřeba aktualizovat definici pracovní doby. Prosím, kontaktujte linku podpory 555 000 123.";
                }

                return text;
            }
        }

        [Bindable(true)]
        public string SubTitle { get { return "Probíhá aktualizace knihy objednávek. Prosím chvíli strpení."; } }

        [Bindable(true)]
        public string Title { get { return "Aktualizace"; } }

        #endregion Properties

        #region Methods

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// A synchronous data manager call; exceptions reach the caller.
        /// </summary>
        public bool IsMigrationNeeded()
        {
            bool ret = false;

            if (datamanager.GetWorkingHoursInfo().MigrationNeeded)
            {
                ret = true;
            }

            return ret;
        }

        public void StartTask()
        {
            migrationTask = Task.Factory.StartNew(() =>
            {
                ValidationResponse response = null;
                WorkingHoursInfo workingHoursInfo = null;
                bool failed = false;
                try
                {
                    response = datamanager.MigrateWorkingHours(false);
                    workingHoursInfo = datamanager.GetWorkingHoursInfo();
                }
                catch (TimeoutException ex)
                {
                    Trace.TraceError(ex.Message);
                    DateTime started = DateTime.Now;
                    while (true)
                    {
                        if (DateTime.Now - started > TimeSpan.FromMinutes(2))
                        {
                            failed = true;
                            break;
                        }

                        try
                        {
                            workingHoursInfo = datamanager.GetWorkingHoursInfo();
                        }
                        catch (Exception pollEx)
                        {
                            Trace.TraceError(pollEx.Message);
                            failed = true;
                            break;
                        }
                        if (!workingHoursInfo.MigrationNeeded)
                        {
                            break;
                        }

                        Thread.Sleep(TimeSpan.FromMilliseconds(1500));
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.Message);
                    failed = true;
                }

                // All three result fields are assigned together on the dispatcher thread, so
                // ResultText reads a consistent set.
                dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        MigrationResult = response;
                        _migrationFailed = failed;
                        _workingHoursInfo = workingHoursInfo;
                        if (TaskFinished != null)
                        {
                            TaskFinished(this, new EventArgs());
                        }

                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs("ResultText"));
                        }

                    }),
                    DispatcherPriority.Normal);
            });
        }

        #endregion Methods
    }
}
