/*
 * A command that names one operation from ExecutingCommandName, with an optional argument object
 * that defaults to null and the time allowed for it. Name and Input are data members but Timeout
 * is not, so data-contract serialization carries the operation and its argument, plus the Id from
 * the ZmqCommand base.
 */
using System;
using System.Runtime.Serialization;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands
{
    [Serializable]
    [DataContract]
    public class ExecutingCommand : ZmqCommand
    {
        [DataMember]
        public ExecutingCommandName Name { get; }

        public override TimeSpan Timeout { get; }

        [DataMember]
        public object Input { get; }

        public ExecutingCommand(
            ExecutingCommandName name,
            TimeSpan timeout,
            object input = null)
        {
            Name = name;
            Timeout = timeout;
            Input = input;
        }
    }
}

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public enum ExecutingCommandName
    {
        ActivateSafeState,
        ResetSafeState,
        Stop,
        MoveToSteps,
        MoveToPosition,
        SetPosition,
        SetSteps,
        SetStepLength,
        AdjustPositionByLength,
        AdjustPositionBySteps,
        SetLimitSteps,
        SetLimitPosition,
        Zero,
        Disconnect,
        Reset,
        ImportSettings,
        ExportSettings
    };
}
