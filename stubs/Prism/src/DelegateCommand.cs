// Stands in for Prism 5's Microsoft.Practices.Prism.Commands.DelegateCommand (not served by any registry):
// only the members the installer UI calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An ICommand over two delegates. Like Prism's, RaiseCanExecuteChanged may be called from any
    /// thread: each CanExecuteChanged handler runs on the synchronization context it subscribed on.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;
        /// <summary>
        /// Handlers are held by strong references, so a subscriber stays alive until it
        /// unsubscribes. Prism 5 keeps them through weak references.
        /// </summary>
        private readonly List<KeyValuePair<EventHandler, SynchronizationContext>> handlers = new List<KeyValuePair<EventHandler, SynchronizationContext>>();

        /// <summary>
        /// Null delegates are accepted here and fail only when the command is used. Prism throws
        /// ArgumentNullException here instead.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                lock (this.handlers)
                {
                    this.handlers.Add(new KeyValuePair<EventHandler, SynchronizationContext>(value, SynchronizationContext.Current));
                }
            }
            remove
            {
                lock (this.handlers)
                {
                    int i = this.handlers.FindIndex(h => h.Key == value);
                    if (i >= 0)
                    {
                        this.handlers.RemoveAt(i);
                    }
                }
            }
        }

        public void RaiseCanExecuteChanged()
        {
            KeyValuePair<EventHandler, SynchronizationContext>[] snapshot;
            lock (this.handlers)
            {
                snapshot = this.handlers.ToArray();
            }
            foreach (var h in snapshot)
            {
                if (h.Value == null || h.Value == SynchronizationContext.Current)
                {
                    h.Key(this, EventArgs.Empty);
                }
                else
                {
                    var handler = h.Key;
                    h.Value.Post(_ => handler(this, EventArgs.Empty), null);
                }
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.canExecuteMethod();
        }

        void ICommand.Execute(object parameter)
        {
            this.executeMethod();
        }
    }
}
