using System;
using System.Runtime.Serialization;

namespace Calvirel.VelsaVex.Model
{
    /// <summary>
    /// A failure of the program's own that is shown to the user with its message.
    /// </summary>
    [Serializable]
    public class DorneDorException : ApplicationException
    {
        public DorneDorException()
        {
        }

        public DorneDorException(string message) : base(message)
        {
        }

        public DorneDorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DorneDorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Reading or writing the toy failed.
    /// </summary>
    [Serializable]
    public class DeviceException : DorneDorException
    {
        public DeviceException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Writing the program's registry key failed.
    /// </summary>
    [Serializable]
    public class RegistryException : DorneDorException
    {
        public RegistryException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
