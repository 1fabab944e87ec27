/*
 * Contracts for updating a variable's value on the client, one untyped and one typed that extends
 * IFocuserVariable.
 */
using System;
using Dordetec.Dranetra.Devices.RalreRix.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public interface IClientFocuserVariable
    {
        void UpdateOnClient(Object value);
    }

    public interface IClientFocuserVariable<T> : IFocuserVariable<T>
    {
        void UpdateOnClient(T value);
    }
}
