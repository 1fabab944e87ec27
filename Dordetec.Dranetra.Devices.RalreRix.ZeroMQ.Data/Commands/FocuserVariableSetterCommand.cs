/*
 * A command that sets one named variable to a typed value. The class keeps Value typed as T, while
 * an explicit implementation exposes it as object through IFocuserVariableSetterCommand, so code
 * holding setters of different T can read Name, Value and Id alike.
 */
using System;
using System.Runtime.Serialization;
using Dordetec.Dranetra.Devices.RalreRix.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands
{
    public interface IFocuserVariableSetterCommand
    {
        string Name { get; }
        object Value { get; }
        Guid Id { get; }
    }

    [Serializable]
    [DataContract]
    public  class FocuserVariableSetterCommand<T> : ZmqCommand, IFocuserVariableSetterCommand
    {
        [DataMember]
        public string Name { get; }

        [DataMember]
        public T Value { get; }

        object IFocuserVariableSetterCommand.Value => Value;

        public override TimeSpan Timeout { get; }

        public FocuserVariableSetterCommand(string name, T value, TimeSpan timeout)
        {
            Name = name;
            Value = value;
            Timeout = timeout;
        }
    }
}
