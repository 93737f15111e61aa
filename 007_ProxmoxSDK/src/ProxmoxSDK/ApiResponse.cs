using System.Net;

namespace ProxmoxVE
{
    /// <summary>
    /// The reply of one Proxmox VE API call: its HTTP status, whether it succeeded, the reason phrase and the parsed content.
    /// </summary>
    public class ApiResponse
    {
        public ApiResponse(HttpStatusCode httpCode, bool success, ApiResponseContent responseContent, string reason)
        {
            this.StatusCode = httpCode;
            this.IsSuccess = success;
            this.ResponseContent = responseContent;
            this.ReasonPhrase = reason;
        }

        public HttpStatusCode StatusCode { get; }
        public bool IsSuccess { get; }
        public ApiResponseContent ResponseContent { get; }
        public string ReasonPhrase { get; }
    }
}
