using System;

namespace Galderex.Devices.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(int code, string message)
            : base(message)
        {
            Code = code;
        }

        /// <summary>
        /// Code carries a numeric reason next to the message. Only the constructor sets it, so it
        /// never changes after the exception is made.
        /// </summary>
        public int Code { get; private set; }
    }

    public class DeviceDataTypeException : Exception
    {
        public DeviceDataTypeException(string message) : base(message) { }
    }

    public class NonExistentOptionException : Exception
    {
        public NonExistentOptionException(string message) : base(message) { }
    }

    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message) { }
    }

    public class DeviceUserException : Exception
    {
        public DeviceUserException(string message) : base(message) { }
    }

    public class InvalidTemplateValueException : Exception
    {
        public InvalidTemplateValueException(string message) : base(message) { }
    }
}
