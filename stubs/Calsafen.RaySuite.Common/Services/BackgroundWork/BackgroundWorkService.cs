// Stand-in for the vendor's Calsafen.RaySuite.Common library: runs background jobs and shows their progress in a plain WPF window.
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Calsafen.RaySuite.Common.Core.Services;

namespace Calsafen.RaySuite.Common.Services.BackgroundWork
{
    /// <summary>
    /// Makes jobs whose work runs off the UI thread, with their progress shown over a window.
    /// </summary>
    public class BackgroundWorkService : IBackgroundWorkService
    {
        private readonly Window owner;

        public BackgroundWorkService(Window owner)
        {
            this.owner = owner;
        }

        public IJob NewJob(Action<IJob> work)
        {
            return new Job(this.owner, work, null, 0, 100);
        }

        /// <summary>
        /// A job, or a step stacked into one (it then reports to its parent).
        /// </summary>
        private sealed class Job : IJob
        {
            /// <summary>
            /// Exclusive jobs run one at a time.
            /// </summary>
            private static readonly SemaphoreSlim ExclusiveGate = new SemaphoreSlim(1, 1);

            private readonly Window owner;

            private readonly Action<IJob> work;

            private readonly Job parent;

            private readonly int from;

            private readonly int to;

            private string message;

            private int progress;

            private CancellingMode cancellingMode;

            private bool modalWithCancel;

            private EventHandler cancelled;

            private ProgressWindow window;

            public Job(Window owner, Action<IJob> work, Job parent, int from, int to)
            {
                this.owner = owner;
                this.work = work;
                this.parent = parent;
                this.from = from;
                this.to = to;
            }

            public event EventHandler Cancelled
            {
                add
                {
                    if (this.parent != null)
                    {
                        this.parent.Cancelled += value;
                    }
                    else
                    {
                        this.cancelled += value;
                    }
                }

                remove
                {
                    if (this.parent != null)
                    {
                        this.parent.Cancelled -= value;
                    }
                    else
                    {
                        this.cancelled -= value;
                    }
                }
            }

            public string Message
            {
                get { return this.message; }
                set
                {
                    this.message = value;
                    if (this.parent != null)
                    {
                        this.parent.Message = value;
                    }

                    this.Refresh();
                }
            }

            public int Progress
            {
                get { return this.progress; }
                set
                {
                    this.progress = value;
                    if (this.parent != null)
                    {
                        this.parent.Progress = this.from + ((this.to - this.from) * value / 100);
                    }

                    this.Refresh();
                }
            }

            public CancellingMode CancellingMode
            {
                get { return this.cancellingMode; }
                set
                {
                    this.cancellingMode = value;
                    if (this.parent != null)
                    {
                        this.parent.CancellingMode = value;
                    }

                    this.Refresh();
                }
            }

            internal Task Task { get; private set; }

            /// <summary>
            /// A cancel button is offered in Cancel mode, and by a modal job that sets no mode.
            /// </summary>
            internal bool HasCancelButton
            {
                get { return this.cancellingMode == CancellingMode.Cancel || (this.modalWithCancel && this.cancellingMode == CancellingMode.None); }
            }

            /// <summary>
            /// Closing the progress window cancels in CancelOnClose mode and wherever a cancel button is offered.
            /// </summary>
            internal bool CancelsOnClose
            {
                get { return this.cancellingMode == CancellingMode.CancelOnClose || this.HasCancelButton; }
            }

            public void Start()
            {
                this.Start(JobOptions.None);
            }

            public void Start(JobOptions options, CancellingMode mode)
            {
                this.cancellingMode = mode;
                this.Start(options);
            }

            /// <summary>
            /// Runs the work on the thread pool; modal and waiting jobs return when it has ended and throw what it threw.
            /// </summary>
            public void Start(JobOptions options)
            {
                var exclusive = (options & (JobOptions.StatusBarExclusive | JobOptions.DialogExclusive)) != 0;
                var blocking = (options & (JobOptions.WaitForCompletion | JobOptions.ModalWithCancel)) != 0;
                this.modalWithCancel = options.HasFlag(JobOptions.ModalWithCancel);
                this.Task = Task.Run(() =>
                {
                    if (exclusive)
                    {
                        ExclusiveGate.Wait();
                    }

                    try
                    {
                        this.work(this);
                    }
                    finally
                    {
                        if (exclusive)
                        {
                            ExclusiveGate.Release();
                        }
                    }
                });

                var dispatcher = this.owner.Dispatcher;
                if (!options.HasFlag(JobOptions.Silent))
                {
                    this.Task.ContinueWith(t => dispatcher.BeginInvoke(new Action(() => this.window?.Close())));
                    dispatcher.Invoke(() =>
                    {
                        this.window = new ProgressWindow(this, this.owner);
                        if (blocking)
                        {
                            this.window.ShowDialog();
                        }
                        else
                        {
                            this.window.Show();
                        }
                    });
                }

                if (!blocking)
                {
                    this.Task.ContinueWith(t => Trace.TraceError(t.Exception.InnerException.ToString()), TaskContinuationOptions.OnlyOnFaulted);
                    return;
                }

                if (dispatcher.CheckAccess() && !this.Task.IsCompleted)
                {
                    // Waiting on the UI thread keeps it pumping, so the work can still reach it.
                    var frame = new DispatcherFrame();
                    this.Task.ContinueWith(t => dispatcher.BeginInvoke(new Action(() => frame.Continue = false)));
                    Dispatcher.PushFrame(frame);
                }

                try
                {
                    this.Task.Wait();
                }
                catch (AggregateException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }

            /// <summary>
            /// Runs a step at once on this thread; its progress 0 to 100 maps onto from to to of this job.
            /// </summary>
            public void StartStacked(Action<IJob> step, int stepFrom, int stepTo)
            {
                step(new Job(this.owner, step, this, stepFrom, stepTo));
            }

            public void Cancel()
            {
                if (this.parent != null)
                {
                    this.parent.Cancel();
                    return;
                }

                this.cancelled?.Invoke(this, EventArgs.Empty);
            }

            private void Refresh()
            {
                var shown = this.window;
                shown?.Dispatcher.BeginInvoke(new Action(shown.Refresh));
            }
        }

        /// <summary>
        /// Shows a job's message and progress, with a cancel button where the job offers one.
        /// </summary>
        private sealed class ProgressWindow : Window
        {
            private readonly Job job;

            private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };

            private readonly ProgressBar bar = new ProgressBar { Height = 16, Minimum = 0, Maximum = 100 };

            private readonly Button cancel = new Button { Content = "Cancel", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };

            public ProgressWindow(Job job, Window owner)
            {
                this.job = job;
                this.Title = owner.Title;
                this.Width = 420;
                this.SizeToContent = SizeToContent.Height;
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStyle = WindowStyle.ToolWindow;
                this.ShowInTaskbar = false;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (owner.IsVisible)
                {
                    this.Owner = owner;
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                this.cancel.Click += (s, e) =>
                {
                    this.cancel.IsEnabled = false;
                    job.Cancel();
                };
                this.Content = new StackPanel { Margin = new Thickness(12), Children = { this.text, this.bar, this.cancel } };

                // The work may have ended before the window came up.
                this.Loaded += (s, e) =>
                {
                    if (job.Task.IsCompleted)
                    {
                        this.Dispatcher.BeginInvoke(new Action(this.Close));
                    }
                };

                // The window stays while the work runs; closing it asks for cancelling where the job allows.
                this.Closing += (s, e) =>
                {
                    if (!job.Task.IsCompleted)
                    {
                        e.Cancel = true;
                        if (job.CancelsOnClose)
                        {
                            job.Cancel();
                        }
                    }
                };
                this.Refresh();
            }

            public void Refresh()
            {
                this.text.Text = this.job.Message;
                this.bar.Value = this.job.Progress;
                this.cancel.Visibility = this.job.HasCancelButton ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
