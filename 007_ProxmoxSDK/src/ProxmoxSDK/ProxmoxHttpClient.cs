/*
 * Wraps the Proxmox VE JSON API over HTTPS. AuthenticateAsync posts credentials to /access/ticket
 * and keeps the returned auth cookie value, CSRF token and a locally computed expiry.
 * SendRequestAsync sits behind the Get/Post/Put/Delete wrappers and does the rest of a request: it
 * creates one shared HttpClient on first use and logs in again shortly before that expiry, or once
 * after a 401/403, when no ApiToken is set. It also drops null parameters and turns the JSON reply
 * into nested dictionaries, lists and plain values. File uploads take a separate HttpWebRequest
 * path that streams a hand-built multipart body using the same cookie and CSRF state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace ProxmoxVE
{
    public class ProxmoxHttpClientBase
    {
        private HttpClient _httpClient;
        private HttpClientHandler _httpClientHandler;
        /// <summary>
        /// Set only by a successful AuthenticateAsync, from the local UTC clock plus the requested
        /// lifetime; the server's reply is not consulted.
        /// </summary>
        private DateTime _ticketExpiry;

        public ProxmoxHttpClientBase(string server, int port = 8006)
        {
            this.Server = server;
            this.Port = port;
        }

        public string Server { get; }
        public int Port { get; }
        public TimeSpan? RequestTimeout { get; set; }
        public bool AllowInvalidCertificates { get; set; }
        /// <summary>
        /// When non-empty, it is sent as a "PVEAPIToken=" Authorization header on each
        /// SendRequestAsync call, and it switches off both automatic re-login paths there.
        /// </summary>
        public string ApiToken { get; set; }
        public string AuthCookie { get; private set; }
        public string CsrfToken { get; private set; }
        /// <summary>
        /// Username and Password are kept so SendRequestAsync and the upload path can log in again
        /// without the caller.
        /// </summary>
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Realm { get; set; }

        private string BuildApiUrl()
        {
            return $"https://{Server}:{Port}/api2/json";
        }

        /// <summary>
        /// A "user@realm" username overrides the realm argument: "root@pam" becomes username "root"
        /// and realm "pam". Credentials are stored before the request, so they stay set even when
        /// login fails. The method returns false on a non-2xx status and throws
        /// ProxmoxResponseException when the reply asks for two-factor authentication.
        /// </summary>
        public async Task<bool> AuthenticateAsync(string username, string password, string realm = "pam", string otp = null, int ticketExpireinSeconds=7200)
        {
            // Only the first two pieces are used: "a@b@c" gives username "a" and realm "b".
            string[] splitUser = username.Split('@');
            if (splitUser.Length > 1)
            {
                username = splitUser[0];
                realm = splitUser[1];
            }

            // A null otp is dropped by SendRequestAsync's parameter cleaning, so it is not sent at
            // all.
            var parameters = new Dictionary<string, object>
            {
                { "username", username },
                { "password", password },
                { "realm", realm },
                { "otp", otp }
            };

            this.Username = username;
            this.Password = password;
            this.Realm = realm;

            // allowRetry false keeps SendRequestAsync from running its own expiry and 401/403
            // re-login, which would call back into this method.
            var response = await SendRequestAsync("/access/ticket", HttpMethod.Post, parameters, allowRetry: false);
            if (response.IsSuccess)
            {
                var data = response.ResponseContent.data.FirstOrDefault();

                if (data != null && data.HasProperty("NeedTFA"))
                {
                    throw new ProxmoxResponseException(response, "Couldn't authenticate user: missing Two Factor Authentication (TFA)");
                }

                // Both values stay null when the reply has no first data entry. In that case
                // ConfigureHttpClientHeaders adds no cookie and no CSRF header is sent.
                CsrfToken = data?.GetString("CSRFPreventionToken");
                AuthCookie = data?.GetString("ticket");
                // The lifetime comes from the parameter, which defaults to 7200 seconds. It is not
                // taken from the server.
                _ticketExpiry = DateTime.UtcNow.AddSeconds(ticketExpireinSeconds);

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool IsTokenExpiringSoon()
        {
            // Example: a login at time t with 7200 seconds sets the expiry to t+120 min, so this
            // returns true from t+115 min on.
            return DateTime.UtcNow > _ticketExpiry.AddMinutes(-5); // Refresh token 5 mins before expiry
        }

        /// <summary>
        /// Runs only while _httpClient is null. Changes to AllowInvalidCertificates or
        /// RequestTimeout after the first request therefore do not reach the client already built.
        /// </summary>
        private void InitializeHttpClient()
        {
            _httpClientHandler = new HttpClientHandler
            {
                CookieContainer = new CookieContainer()
            };

            if (!AllowInvalidCertificates)
            {
                // With AllowInvalidCertificates false, any SslPolicyErrors rejects the
                // certificate. Otherwise it is accepted if its subject contains "CN=" plus Server,
                // or if the request host equals Server ignoring case.
                _httpClientHandler.ServerCertificateCustomValidationCallback =
                    (request, cert, chain, errors) =>
                    {
                        // Reject certificates that fail chain or name validation
                        if (errors != SslPolicyErrors.None)
                            return false;

                        // Validate by hostname
                        if (cert.Subject.Contains("CN=" + Server))
                            return true;

                        // Allow if the host header matches
                        if (request.RequestUri.Host.Equals(Server, StringComparison.OrdinalIgnoreCase))
                            return true;

                        return false; // Reject unknown certs
                    };
            } else
            {
                // With AllowInvalidCertificates true, every certificate is accepted whatever its
                // errors.
                _httpClientHandler.ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) =>
                {
                    return true; // Accept self-signed cert
                };
            }

            _httpClient = new HttpClient(_httpClientHandler);

            // Without a value, HttpClient keeps its built-in 100-second default timeout.
            if (RequestTimeout.HasValue)
                _httpClient.Timeout = RequestTimeout.Value;
        }

        private void ConfigureHttpClientHeaders()
        {
            // Runs before every request. Re-adding a cookie with the same name, path and domain
            // replaces the stored one, so a newer login value takes over in the shared container.
            _httpClient.DefaultRequestHeaders.Clear();

            if (!string.IsNullOrEmpty(AuthCookie))
            {
                _httpClientHandler.CookieContainer.Add(new Cookie("PVEAuthCookie", AuthCookie, "/", Server));
            }
        }

        /// <summary>
        /// Steps in order: credential and expiry check, one-time client creation, cookie, URL,
        /// parameter cleaning, query string or JSON body, send, a single re-login retry on 401/403,
        /// then parsing.
        /// </summary>
        private async Task<ApiResponse> SendRequestAsync(
            string endpoint,
            HttpMethod method,
            Dictionary<string, object> parameters = null,
            bool allowRetry = true)
        {
            // With no ApiToken and no stored credentials, it returns a 401-shaped ApiResponse
            // without touching the network.
            if (allowRetry && string.IsNullOrEmpty(ApiToken))
            {
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                    return new ApiResponse(HttpStatusCode.Unauthorized, false, null, "Missing authentication credentials.");

                if (IsTokenExpiringSoon())
                    await AuthenticateAsync(Username, Password, Realm);
            }

            if (_httpClient == null)
                InitializeHttpClient();

            ConfigureHttpClientHeaders();

            var reqUrl = BuildApiUrl() + endpoint;

            // Null values are dropped and bools become 1/0. The caller's dictionary is left
            // unchanged. For example, {skiplock:true, timeout:null} becomes {skiplock:1}.
            var cleanedParameters = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (var kvp in parameters)
                {
                    if (kvp.Value != null)
                    {
                        object val = kvp.Value;

                        // Handle bool conversion
                        if (val is bool b)
                            val = b ? 1 : 0;

                        cleanedParameters[kvp.Key] = val;
                    }
                }
            }

            // GET or DELETE: build query string
            if (method == HttpMethod.Get || method == HttpMethod.Delete)
            {
                if (cleanedParameters.Count > 0)
                {
                    // Values go through ToString and are URL-encoded; keys are used as given. For
                    // example, {full:1, type:"ssd"} appends "?full=1&type=ssd".
                    var queryString = string.Join("&", cleanedParameters.Select(a => $"{a.Key}={WebUtility.UrlEncode(a.Value.ToString())}"));
                    reqUrl += $"?{queryString}";
                }
            }

            var request = new HttpRequestMessage(method, reqUrl);
            // On the request, not the shared client's default headers: the VMs of a deploy send at the same time.
            if (!string.IsNullOrEmpty(CsrfToken))
                request.Headers.Add("CSRFPreventionToken", CsrfToken);
            if (!string.IsNullOrEmpty(ApiToken))
                request.Headers.TryAddWithoutValidation("Authorization", "PVEAPIToken=" + ApiToken);
            
            // Only POST and PUT get a JSON body. A POST whose parameters are all null is sent with
            // no body.
            if (cleanedParameters.Count > 0)
            {
                if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    var jsonData = JsonConvert.SerializeObject(cleanedParameters);
                    request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                }
            }

            // There is no try around the send, so network failures and timeouts propagate to the
            // caller as exceptions.
            var response = await _httpClient.SendAsync(request);
            var responseBodyString = await response.Content.ReadAsStringAsync();

            // Logs in again and resends once with allowRetry false, passing the original
            // parameters so cleaning runs again. The second response is returned whatever its
            // status.
            if ((response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized) && allowRetry && string.IsNullOrEmpty(ApiToken))
            {
                await AuthenticateAsync(Username, Password, Realm);
                return await SendRequestAsync(endpoint, method, parameters, allowRetry: false);
            }

            object parsedData = null;
            // An empty or non-JSON body leaves parsedData null. A top-level JSON array becomes a
            // List, which the "as Dictionary" cast below also turns into null.
            try
            {
                var jtoken = JsonConvert.DeserializeObject<JToken>(responseBodyString);
                parsedData = ConvertJTokenToDictionary(jtoken);
            }
            catch {}

            // success mirrors HttpResponseMessage.IsSuccessStatusCode, which is true for 2xx codes
            // only.
            return new ApiResponse(
                httpCode: response.StatusCode,
                success: response.IsSuccessStatusCode,
                responseContent: new ApiResponseContent(parsedData as Dictionary<string, object>),
                reason: response.ReasonPhrase);
        }

        /// <summary>
        /// config["filename"] must be a local file path. Every other entry becomes a form field
        /// placed before the file part. The full body length is computed first so the file can be
        /// streamed without buffering.
        /// </summary>
        public async Task<ApiResponse> UploadToStorage_UsingHttpWebRequest(string endpoint, Dictionary<string, object> config, CancellationToken cancellationToken = default)
        {
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && IsTokenExpiringSoon())
                await AuthenticateAsync(Username, Password, Realm);

            var boundary = "----ProxmoxBoundary" + Guid.NewGuid().ToString("N");
            var newline = "\r\n";
            // A missing "filename" key throws KeyNotFoundException, and a file that does not exist
            // makes FileInfo.Length throw FileNotFoundException, both before any request is sent.
            var filePath = config["filename"].ToString();
            var fileName = Path.GetFileName(filePath);
            var fileInfo = new FileInfo(filePath);
            var fileSize = fileInfo.Length;

            // Build preamble
            StringBuilder header = new StringBuilder();
            // Fields follow dictionary enumeration order. StorageService's {content:"iso",
            // filename:path} yields one "content" part and then the file part.
            foreach (var kvp in config)
            {
                if (kvp.Key == "filename") continue; // skip file field in preamble

                header.Append("--" + boundary + newline);
                header.Append($"Content-Disposition: form-data; name=\"{kvp.Key}\"{newline}{newline}{kvp.Value}{newline}");
            }
            header.Append("--" + boundary + newline);
            header.Append("Content-Disposition: form-data; name=\"filename\"; filename=\"" + fileName + "\"" + newline);
            header.Append("Content-Type: application/octet-stream" + newline + newline);

            var preBodyBytes = Encoding.UTF8.GetBytes(header.ToString());
            var postBodyBytes = Encoding.UTF8.GetBytes(newline + "--" + boundary + "--" + newline);
            // The postamble is always 59 bytes: CRLF, "--", the 51-character boundary, "--" and
            // CRLF. A 300-byte preamble with a 1,000,000-byte file gives 1,000,359. The bytes
            // written must match this exactly, because ContentLength is fixed and buffering is
            // off.
            long contentLength = preBodyBytes.Length + fileSize + postBodyBytes.Length;

            var reqUrl = BuildApiUrl() + endpoint;

            var request = (HttpWebRequest)WebRequest.Create(reqUrl);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.ContentLength = contentLength;
            // 30 × 60 × 1000 = 1,800,000 milliseconds.
            request.Timeout = 30 * 60 * 1000; // 30 mins
            request.KeepAlive = true;
            request.AllowWriteStreamBuffering = false; // Enable streaming
            // This callback is separate from the HttpClient one. It accepts a certificate when
            // AllowInvalidCertificates is set or there are no policy errors, with no subject or
            // host check.
            request.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback((sender, cert, chain, sslPolicyErrors) => AllowInvalidCertificates || sslPolicyErrors == SslPolicyErrors.None);

            // Set auth headers
            if (!string.IsNullOrEmpty(CsrfToken))
            {
                request.Headers["CSRFPreventionToken"] = CsrfToken;
            }

            if (!string.IsNullOrEmpty(AuthCookie))
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(new Cookie("PVEAuthCookie", AuthCookie, "/", Server));
            }

            // Write body in chunks
            using (var requestStream = await request.GetRequestStreamAsync())
            {
                // Write preamble
                await requestStream.WriteAsync(preBodyBytes, 0, preBodyBytes.Length, cancellationToken);

                // Write file in chunks
                using (var fileStream = File.OpenRead(filePath))
                {
                    // The loop stops when ReadAsync returns 0 at end of file. Only bytesRead bytes
                    // are written, because the last chunk is usually shorter than the buffer.
                    byte[] buffer = new byte[1024 * 1024]; //1MB chunks
                    int bytesRead;
                    while ((bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        await requestStream.WriteAsync(buffer, 0, bytesRead);
                    }
                }

                // Write postamble
                await requestStream.WriteAsync(postBodyBytes, 0, postBodyBytes.Length, cancellationToken);
            }

            // Get response
            try { 
                // GetResponseAsync throws WebException for non-2xx statuses, which is why this
                // branch can hard-code success: true.
                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                using (var requestStream = response.GetResponseStream())
                using (var reader = new StreamReader(requestStream))
                {
                    var json = JsonConvert.DeserializeObject<JObject>(await reader.ReadToEndAsync());

                    var parsedData = ConvertJTokenToDictionary(json);

                    return new ApiResponse(
                        httpCode: response.StatusCode,
                        success: true,
                        responseContent: new ApiResponseContent(parsedData as Dictionary<string, object>),
                        reason: response.StatusDescription);
                }
            }
            catch (WebException ex)
            {
                // The error body text becomes the reason and the content stays null. Failures with
                // no response at all, such as DNS errors or timeouts, are rethrown.
                if (ex.Response != null)
                {
                    using (var requestStream = ex.Response.GetResponseStream())
                    using (var reader = new StreamReader(requestStream))
                    {
                        var error = await reader.ReadToEndAsync();
                        return new ApiResponse(
                            httpCode: ((HttpWebResponse)ex.Response).StatusCode,
                            success: false,
                            responseContent: null,
                            reason: error);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Recursive conversion: objects become Dictionary&lt;string, object&gt;, arrays become
        /// List&lt;object&gt;, and scalars become their CLR value. For example,
        /// {"data":[{"vmid":100}]} yields a dictionary whose "data" is a list holding a dictionary
        /// with vmid 100 as a long. Any other token kind becomes null.
        /// </summary>
        private object ConvertJTokenToDictionary(JToken token)
        {
            if (token is JObject obj)
                return obj.Properties().ToDictionary(p => p.Name, p => ConvertJTokenToDictionary(p.Value));
            if (token is JArray arr)
                return arr.Select(ConvertJTokenToDictionary).ToList();
            if (token is JValue val)
                return val.Value;
            return null;
        }

        /// <summary>
        /// The four wrappers differ only in HTTP method. All of them keep allowRetry true, so they
        /// get the expiry check and the 401/403 retry.
        /// </summary>
        public async Task<ApiResponse> GetAsync(string endpoint, Dictionary<string, object> parameters = null)
        {
            return await SendRequestAsync(endpoint, HttpMethod.Get, parameters);
        }

        public async Task<ApiResponse> PostAsync(string endpoint, Dictionary<string, object> parameters = null)
        {
            return await SendRequestAsync(endpoint, HttpMethod.Post, parameters);
        }

        public async Task<ApiResponse> PutAsync(string endpoint, Dictionary<string, object> parameters = null)
        {
            return await SendRequestAsync(endpoint, HttpMethod.Put, parameters);
        }

        public async Task<ApiResponse> DeleteAsync(string endpoint, Dictionary<string, object> parameters = null)
        {
            return await SendRequestAsync(endpoint, HttpMethod.Delete, parameters);
        }

        /// <summary>
        /// Expands numbered device settings into flat keys. baseKey "net" with
        /// {0:"virtio,bridge=vmbr0", 1:"e1000"} sets "net0" and "net1". Existing keys are
        /// overwritten, and a null or empty map changes nothing.
        /// </summary>
        public static void AddParametersWithIndexes(Dictionary<string, object> targetParameters, string baseKey, IDictionary<int, string> indexedValues)
        {
            if (indexedValues == null || indexedValues.Count == 0)
                return;

            foreach (var kvp in indexedValues)
            {
                targetParameters[$"{baseKey}{kvp.Key}"] = kvp.Value;
            }
        }
    }

    /// <summary>
    /// The concrete type the service classes depend on; host and port are passed through to the
    /// base constructor.
    /// </summary>
    public class ProxmoxHttpClient : ProxmoxHttpClientBase
    {
        private readonly string _host;
        private readonly int _port;

        public ProxmoxHttpClient(string host, int port = 8006) : base  (host, port)
        {
            _host = host;
            _port = port;
        }
    }
}
