using System;

namespace ProxmoxVE
{
    /// <summary>
    /// Thrown when a reply cannot be used as the call expects.
    /// </summary>
    public class ProxmoxResponseException : Exception
    {
        public ProxmoxResponseException(ApiResponse response, string message) : base(message)
        {
            this.Response = response;
        }

        public ApiResponse Response { get; }
    }
}
