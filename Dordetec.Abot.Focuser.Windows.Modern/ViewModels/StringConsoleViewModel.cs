/*
 * Keeps a rolling log of up to 1000 messages from the event aggregator's Message stream. It counts
 * the messages by level and shows them as one text block, filtered by three on/off toggles. Both
 * toggle changes and incoming messages are observed on the WPF dispatcher before the queue,
 * counters, current filter or Text are updated. A toggle change rebuilds Text from the whole
 * queue. A new message is first recorded by ModifyQueue and then appended to Text if it passes the
 * current filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Collections.Immutable;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications;
using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public class StringConsoleViewModel : ReactiveObject, IDisposable
    {
        #region private members
        /// <summary>
        /// Holds both constructor subscriptions so Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        /// <summary>
        /// Recent messages in arrival order, capped at limit by ModifyQueue; a filter change
        /// re-renders Text from here.
        /// </summary>
        private readonly Queue<Message> queue = new Queue<Message>();
        /// <summary>
        /// Counts cover every message still in the queue, including ones the filter hides; warnings
        /// are added to errorCount.
        /// </summary>
        private int infoCount;
        private int overrideCount;
        private int errorCount;
        private bool isInfoOn = true;
        private bool isOverrideOn = true;
        private bool isErrorOn = true;
        private string text = string.Empty;
        private bool isLocked = true;
        private readonly EventAggregator eventAggregator;

        /// <summary>
        /// Filter last built from the toggles, read by the message subscription to decide whether
        /// to append. It stays All until the combined toggle value first reaches the dispatcher.
        /// </summary>
        private MessageLevels currentFilter = MessageLevels.All;
        private const int limit = 1000;
        #endregion
        #region public properties

        /// <summary>
        /// The setter exists so that the ++ and -- in ModifyQueue go through RaiseAndSetIfChanged
        /// and bound views are notified.
        /// </summary>
        public int InfoCount
        {
            get => this.infoCount;
            // ReSharper disable once UnusedMember.Global
            set => this.RaiseAndSetIfChanged(ref this.infoCount, value);
        }

        public int OverrideCount
        {
            get => this.overrideCount;
            // ReSharper disable once UnusedMember.Global
            set => this.RaiseAndSetIfChanged(ref this.overrideCount, value);
        }

        public int ErrorCount
        {
            get => this.errorCount;
            // ReSharper disable once UnusedMember.Global
            set => this.RaiseAndSetIfChanged(ref this.errorCount, value);
        }

        public bool IsInfoOn
        {
            get => this.isInfoOn;
            set => this.RaiseAndSetIfChanged(ref this.isInfoOn, value);
        }

        public bool IsOverrideOn
        {
            get => this.isOverrideOn;
            set => this.RaiseAndSetIfChanged(ref this.isOverrideOn, value);
        }

        public bool IsErrorOn
        {
            get => this.isErrorOn;
            set => this.RaiseAndSetIfChanged(ref this.isErrorOn, value);
        }

        public string Text
        {
            get => text;

            set => this.RaiseAndSetIfChanged(ref this.text, value);
        }

        public bool IsLocked
        {
            get => this.isLocked;
            // ReSharper disable once UnusedMember.Global
            set => this.RaiseAndSetIfChanged(ref this.isLocked, value);
        }
        #endregion

        public StringConsoleViewModel (
            EventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            // Each WhenAnyValue emits its current value on subscription, so CombineLatest yields a
            // filter at once. With all toggles on, that filter is Info | Override | Error |
            // Warning. Turning IsErrorOn off removes both Error and Warning.
            var filters = this.WhenAnyValue(x => x.IsInfoOn)
                .Select(b => b ? MessageLevels.Info : MessageLevels.None)
                .CombineLatest(
                    this.WhenAnyValue(x => x.IsOverrideOn).Select(b => b ? MessageLevels.Override : MessageLevels.None),
                    this.WhenAnyValue(x => x.IsErrorOn).Select(b => b ? MessageLevels.Error | MessageLevels.Warning : MessageLevels.None),
                    (i, o, e) => i | o | e);

            // Stores the filter first so later messages use it, then rebuilds Text from the queue,
            // oldest first, joined with CRLF.
            this.subscriptions.Add(filters.ObserveOn(Application.Current.Dispatcher).Subscribe(filter =>
            {
                this.currentFilter = filter;
                this.Text = string.Join("\r\n", this.queue.Where(m => filter.HasFlag(m.Level)).Select(GetStringRepresentation));
            }));

            // Application.Current must exist when this constructor runs, since both subscriptions
            // take its Dispatcher.
            var stream = eventAggregator.GetEventStream<Message>();

            // ModifyQueue runs before the filter, so every message is buffered and counted even
            // when hidden; only passing messages are appended, each with a leading CRLF.
            this.subscriptions.Add(stream
                .ObserveOn(Application.Current.Dispatcher)
                .Do(this.ModifyQueue)
                .Where(m => this.currentFilter.HasFlag(m.Level))
                .Subscribe(m => this.Text += "\r\n" + GetStringRepresentation(m)));
        }

        /// <summary>
        /// Produces a bracketed local timestamp on a 24-hour clock, a space, then the message text.
        /// </summary>
        private static string GetStringRepresentation(Message message) =>
            $"[{message.LocalTimestamp:yyyy-MM-dd HH:mm:ss}] {message.Text}";

        /// <summary>
        /// Keeps the buffer at no more than limit entries. At 1000 entries, the oldest is dropped
        /// and its counter decremented before the new one is queued, so the count stays 1000.
        /// Warnings are counted with errors; any other level throws.
        /// </summary>
        private void ModifyQueue(Message message)
        {
            // Checked before enqueueing, so the queue never exceeds limit.
            if (this.queue.Count == limit)
            {
                var element = this.queue.Dequeue();
                if (element.Level == MessageLevels.Info)
                {
                    this.InfoCount--;
                }
                else if (element.Level == MessageLevels.Override)
                {
                    this.OverrideCount--;
                }
                else // Error or Warning
                {
                    this.ErrorCount--;
                }
            }

            this.queue.Enqueue(message);

            if (message.Level == MessageLevels.Info)
            {
                this.InfoCount++;
            }
            else if (message.Level == MessageLevels.Override)
            {
                this.OverrideCount++;
            }
            else if (message.Level == MessageLevels.Error || message.Level == MessageLevels.Warning)
            {
                this.ErrorCount++;
            }
            else
            {
                throw new Exception($"Unexpected MessageLevel: {message.Level}");
            }
        }

        #region IDisposable implementation
        private bool disposed;
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            this.Dispose(true);

            // Suppress finalization
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (this.disposed)
                return;

            if (disposing)
            {
                this.subscriptions.Dispose();
            }

            this.disposed = true;
        }

        ~StringConsoleViewModel()
        {
            // From the finalizer only the flag is set; the subscriptions are left untouched.
            this.Dispose(false);
        }
        #endregion
    }
}
