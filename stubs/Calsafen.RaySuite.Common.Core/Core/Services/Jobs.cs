// Stand-in for the vendor's Calsafen.RaySuite.Common library: the background job contract (the WPF service comes with the UI part).
using System;

namespace Calsafen.RaySuite.Common.Core.Services
{
    /// <summary>
    /// How a job runs and shows itself.
    /// </summary>
    [Flags]
    public enum JobOptions
    {
        /// <summary>In the background, with its progress shown; Start returns at once.</summary>
        None = 0,

        /// <summary>In the background without showing progress; Start returns at once.</summary>
        Silent = 1,

        /// <summary>Holds the status bar for its progress while it runs.</summary>
        StatusBarExclusive = 2,

        /// <summary>Start returns only when the job has ended.</summary>
        WaitForCompletion = 4,

        /// <summary>A modal progress dialog with a cancel button; Start returns when the job has ended.</summary>
        ModalWithCancel = 8,

        /// <summary>No other job dialog is shown while it runs.</summary>
        DialogExclusive = 16
    }

    /// <summary>
    /// Whether and how the user can cancel a job.
    /// </summary>
    public enum CancellingMode
    {
        /// <summary>The default: no cancelling offered.</summary>
        None,

        /// <summary>The user can cancel it.</summary>
        Cancel,

        /// <summary>It is cancelled when its progress display is closed.</summary>
        CancelOnClose,

        /// <summary>It cannot be cancelled.</summary>
        NotAllowed,

        /// <summary>Its progress is shown, without a cancel button.</summary>
        UpdateUiWithoutCancellButton
    }

    /// <summary>
    /// A piece of work run by the background work service.
    /// </summary>
    public interface IJob
    {
        string Message { get; set; }

        /// <summary>Progress in percent, 0 to 100.</summary>
        int Progress { get; set; }

        CancellingMode CancellingMode { get; set; }

        /// <summary>Raised when the job is cancelled; the work checks it and stops.</summary>
        event EventHandler Cancelled;

        void Start();

        void Start(JobOptions options);

        void Start(JobOptions options, CancellingMode cancellingMode);

        /// <summary>
        /// Runs a step inside this job at once, its progress 0 to 100 mapped onto this job's from to to.
        /// </summary>
        void StartStacked(Action<IJob> step, int from, int to);

        void Cancel();
    }

    /// <summary>
    /// Makes jobs.
    /// </summary>
    public interface IBackgroundWorkService
    {
        /// <summary>
        /// A job that runs the work when started.
        /// </summary>
        IJob NewJob(Action<IJob> work);
    }
}
