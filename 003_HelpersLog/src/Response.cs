#region

using System;

#endregion

namespace Helpers.Common
{
    /// <summary>
    /// The outcome of an operation: whether it succeeded, its message and exception when it failed,
    /// and the result it returned.
    /// </summary>
    public class Response<RType>
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }

        public RType Result { get; set; }
    }
}
