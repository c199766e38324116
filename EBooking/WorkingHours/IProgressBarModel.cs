/*
 * Describes a progress-bar task with title, subtitle, a close-after-finish flag, a
 * Dispatcher-taking Init, StartTask, and a TaskFinished event.
 */
using System;
using System.Windows.Threading;

namespace EBooking.WorkingHours
{
    public interface IProgressBarModel
    {
        event EventHandler TaskFinished;

        bool CloseAfterFinish { get; }
        string SubTitle { get; }
        string Title { get; }

        void Init(Dispatcher dispatcher);
        void StartTask();
    }
}
