// Stands in for the exceptions of the ASCOM platform (namespace ASCOM, ASCOM.Exceptions.dll):
// only the ones the drivers here throw.
using System;

namespace ASCOM
{
    /// <summary>Base of the errors a driver reports to its client.</summary>
    public class DriverException : Exception
    {
        public DriverException(string message) : base(message)
        {
        }
    }

    /// <summary>The client asked for an Action name the driver does not know.</summary>
    public class ActionNotImplementedException : DriverException
    {
        public ActionNotImplementedException(string action)
            : base($"Action '{action}' is not implemented in this driver.")
        {
        }
    }

    /// <summary>The client called a method the driver does not implement.</summary>
    public class MethodNotImplementedException : DriverException
    {
        public MethodNotImplementedException(string method)
            : base($"Method {method} is not implemented in this driver.")
        {
        }
    }
}
