/*
 * Holds a named, typed variable on the client side and lets callers read it or set it. The latest
 * value is cached and replayed to subscribers. Setting it sends a setter command through the
 * client and awaits the reply, but it leaves the cached value alone. Only UpdateOnClient changes
 * that value. An event-args type pairs a name with a data sample.
 */
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client
{
    internal class ClientFocuserVariable<T> : IClientFocuserVariable<T>
    {
        private readonly string name;

        private readonly ZeroMQFocuserClient client;

        /// <summary>
        /// Starts at default(T), so Value and new subscribers see default(T) until the first
        /// UpdateOnClient call.
        /// </summary>
        private readonly BehaviorSubject<T> subject = new BehaviorSubject<T>(default(T));

        public IObservable<T> ValueSequence => subject.AsObservable();

        public T Value => subject.Value;

        public ClientFocuserVariable(ZeroMQFocuserClient client, string name)
        {
            this.client = client;
            this.name = name;
        }

        Task IFocuserVariable.SetAsync(object value)
        {
            // A null value fails this test, so null is rejected even when T is a reference type.
            if (value is T)
            {
                return SetAsync((T)value);
            }

            throw new ArgumentException($"Focuser variable {name} cannot be set to value {value}.");
        }

        public Task SetAsync(T value) => client.MQObject.SendCommandAwaitReplyAsync(new FocuserVariableSetterCommand<T>(name, value, client.ControllerConfig.VariableUpdateTimeout));

        public void UpdateOnClient(T value)
        {
            subject.OnNext(value);
        }

        /// <summary>
        /// There is no type check here, unlike the non-generic SetAsync, so a mismatched value
        /// makes the cast throw.
        /// </summary>
        public void UpdateOnClient(object value)
        {
            UpdateOnClient((T)value);
        }
    }

    public class UpdateArrivedEventArgs: EventArgs
    {
        string name;

        IDataSample data;

        public string Name => name;

        public IDataSample Data => data;

        public UpdateArrivedEventArgs(string name, IDataSample sample)
        {
            this.name = name;
            this.data = sample;
        }
    }
}
