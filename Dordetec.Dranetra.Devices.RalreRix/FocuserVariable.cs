/*
 * Keeps one focuser variable's latest value in a subject that observers can watch, and sends
 * writes through the controller using queries that the handler builds. Within this class the value
 * changes only through a device read in UpdateItselfAsync, through SetControllerSideOnly, or when
 * the Applier of an ImportPack runs.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;


namespace Dordetec.Dranetra.Devices.RalreRix
{

    internal sealed class FocuserVariable<T> : IFocuserVariable<T>, IVariable
    {
        /// <summary>
        /// Starts at default(T), so Value and new subscribers see that default until the first
        /// update arrives.
        /// </summary>
        private readonly BehaviorSubject<T> subject = new BehaviorSubject<T>(default(T));
        private readonly SteelDriveController controller;
        private readonly VariableHandler<T> handler;

        public IObservable<T> ValueSequence => subject.AsObservable();
        public T Value => subject.Value;
        public string Name => handler.Name;
        public bool InSummary { get; }


        public FocuserVariable(
            SteelDriveController controller,
            VariableHandler<T> handler,
            bool inSummary = false)
        {
            this.controller = controller;
            this.handler = handler;
            InSummary = inSummary;
        }


        Task IFocuserVariable.SetAsync(object value)
        {
            // A boxed value of any other type throws InvalidCastException here, before any query
            // is built.
            return SetAsync((T)value);
        }


        public Task SetAsync(T value)
        {
            var query = handler.GetSetterQuery(value);
            return controller.SetVariableAsync(this, value, query);
        }


        public async Task UpdateItselfAsync(bool refresh, CancellationToken token)
        {
            if (refresh)
            {
                var value = await controller.SendQueryAsync(handler.Getter, token)
                    .ConfigureAwait(false);
                subject.OnNext(value);
            }
            else
            {
                // Re-emits the cached value without querying the device, so subscribers still get
                // a notification on this cycle.
                subject.OnNext(subject.Value);
            }
        }


        public ImportPack GetImportingSetter(string value)
        {
            if (handler.Parser(value).TryGetValue(out var parsed)) {
                var query = handler.GetSetterQuery(parsed);
                // The local update is deferred into the Applier, so the subject keeps its old
                // value until the caller invokes it.
                return new ImportPack(query, () => subject.OnNext(parsed));
            }
            // Reached when the parser yields no value; nothing is queued or applied.
            throw new InvalidOperationException($"Could not parse value: {value} for variable: {handler.Name}.");
        }


        public string GetFormattedValue()
        {
            return handler.Formatter(Value);
        }


        /// <summary>
        /// Changes only the local subject; no query is sent.
        /// </summary>
        public void SetControllerSideOnly(T value)
        {
            subject.OnNext(value);
        }


        public void Dispose()
        {
            subject.Dispose();
        }
    }

}
