/*
 * Runs a data import behind a progress dialog. Init stores the UI dispatcher. StartTask then runs
 * the import on a background task and polls its status until it leaves NONE and RUNNING. Finally,
 * on the dispatcher, it records the status, raises TaskFinished and announces the ResultText
 * change. Init must precede StartTask, since completion is posted through the stored dispatcher.
 * Title, SubTitle and ResultText are display strings. Their years are the first four characters of
 * the start_date and end_date attributes.
 */
using CalendarCntlTypes;
using EbookingContract;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using EBooking.WorkingHours;

namespace EBooking.Import
{
    public class ImportModel : IProgressBarModel, System.ComponentModel.INotifyPropertyChanged
    {
        private IImportModelDataManager dataManager;
        private System.Windows.Threading.Dispatcher dispatcher;
        private string endDate;
        private string endYear;
        private System.Xml.XmlElement g2Data;
        private EbookingContract.ImportDataStatus importResult;
        private string startDate;
        private string startYear;

        public ImportModel(IImportModelDataManager dataManager, System.Xml.XmlElement g2Data)
        {
            // GetAttribute returns an empty string for a missing attribute, so the length test
            // selects the fallback. If either value has four characters or fewer, both years stay
            // empty; otherwise each year is that value's first four characters.
            startDate = g2Data.GetAttribute("start_date");
            endDate = g2Data.GetAttribute("end_date");
            if (startDate != null && endDate != null && startDate.Length > 4 && endDate.Length > 4)
            {
                startYear = startDate.Substring(0, 4);
                endYear = endDate.Substring(0, 4);
            }
            else
            {
                startYear = string.Empty;
                endYear = string.Empty;
            }
            this.dataManager = dataManager;
            this.g2Data = g2Data;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler TaskFinished;

        /// <summary>
        /// importResult is assigned only on completion, and this returns false only when it is
        /// FAILED.
        /// </summary>
        public bool CloseAfterFinish
        {
            get
            {
                bool a = true;
                if (importResult == EbookingContract.ImportDataStatus.FAILED || importResult == EbookingContract.ImportDataStatus.FAILED)
                {
                    a = false;
                }
                return a;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string ResultText
        {
            get
            {
                string a = string.Empty;
                // Any status other than DONE or FAILED gives an empty string.
                switch (importResult)
                {
                    case EbookingContract.ImportDataStatus.DONE:
                        // Checking only startYear is enough, because the constructor always sets
                        // both years together.
                        if (isYearParsed())
                        {
                            a = string.Format("Import dat {0} - {1} proběhl úspěšně.", startYear, endYear);
                        }
                        else
                        {
                            a = "Import dat proběhl úspěšně.";
                        }
                        break;

                    case EbookingContract.ImportDataStatus.FAILED:
                        if (isYearParsed())
                        {
                            a = string.Format("Import dat {0} - {1} selhal. Status:{2}", startYear, endYear, importResult);
                        }
                        else
                        {
                            a = "Import dat selhal.";
                        }
                        break;
                }
                return a;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string SubTitle
        {
            get
            {
                string a = string.Empty;
                if (startDate != null && endDate != null && startDate.Length > 4 && endDate.Length > 4)
                {
                    a = string.Format("Probíhá import dat {0} - {1} do nového kalendáře.", startDate.Substring(0, 4), endDate.Substring(0, 4));
                }
                else
                {
                    a = "Probíhá import dat do nového kalendáře.";
                }
                return a;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string Title
        {
            get
            {
                return "Import";
            }
        }

        public void Init(System.Windows.Threading.Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public void StartTask()
        {
            // The element is handed over as task state. The return value of ImportDataFromAISAsync
            // is ignored, so completion is detected only by polling GetImportDataFromAISStatus.
            System.Threading.Tasks.Task.Factory.StartNew(new System.Action<object>((object state) =>
            {
                EbookingContract.ImportDataStatus response;
                System.Xml.XmlElement stateAsXml = state as System.Xml.XmlElement;
                dataManager.ImportDataFromAISAsync(stateAsXml);
                // The task sleeps before each status read, so at least 1.5 seconds pass before a
                // result. Polling continues for as long as the status stays NONE or RUNNING.
                do
                {
                    System.Threading.Thread.Sleep(1500);
                    response = dataManager.GetImportDataFromAISStatus();
                }
                while (response == EbookingContract.ImportDataStatus.NONE || response == EbookingContract.ImportDataStatus.RUNNING);
                // The final step runs on the dispatcher thread. importResult is set first, so
                // TaskFinished handlers and ResultText bindings both see the final status.
                dispatcher.BeginInvoke(new System.Action(() =>
                {
                    importResult = response;
                    TaskFinished.Invoke(this, new System.EventArgs());
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ResultText"));
                }), System.Windows.Threading.DispatcherPriority.Normal, Array.Empty<object>());
            }), g2Data);
        }

        private bool isYearParsed()
        {
            return !string.IsNullOrEmpty(startYear);
        }
    }
}
