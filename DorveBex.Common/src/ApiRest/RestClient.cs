/*
 * Sends blocking JSON requests through one HttpClient bound to a base address. Request serializes
 * an optional body, adds per-call headers on top of the default ones, waits for the reply and
 * pairs it with its body text in a ResponseData; any exception becomes a 500 result.
 * ParseResponseBody then deserializes that text for success codes.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace DorveBex.Common.ApiRest
{
    public class RestClient
    {
        private readonly HttpClient httpClient;

        public RestClient(string baseAddress, int timeout = 0, Dictionary<string, string> headers = null)
        {
            httpClient = new HttpClient(new HttpClientHandler()
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            })
            {
                BaseAddress = new Uri(baseAddress)
            };
            // The timeout is in seconds; zero or less keeps the HttpClient default.
            if (timeout > 0)
                httpClient.Timeout = TimeSpan.FromSeconds(timeout);

            if (headers != null)
                AddDefaultHeaders(headers);
        }

        public ResponseData Request<T>(HttpMethod method, string url, T? data = default, Dictionary<string, string>? headers = null)
        {
            try
            {
                HttpRequestMessage httpRequestMessage = new(method, url);

                // A null body sends no content; for a value type T the default, such as 0, is not
                // null and is still sent as JSON.
                if (data != null)
                    httpRequestMessage.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");

                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                        httpRequestMessage.Headers.Add(header.Key, header.Value);
                }
                // .Result blocks the calling thread. A relative url resolves against the base
                // address, and the body is read as text whatever the status.
                HttpResponseMessage httpResponse = httpClient.SendAsync(httpRequestMessage).Result;
                string httpResponseData = httpResponse.Content.ReadAsStringAsync().Result;
                return new ResponseData(httpResponse, httpResponseData);
            }
            catch (Exception x)
            {
                // Timeouts, network and serialization failures all come back as a 500 with the
                // exception text as Data, so only the body tells them apart from a server error.
                return new ResponseData(new HttpResponseMessage(HttpStatusCode.InternalServerError), x.ToString());
            }
        }

        public bool ParseResponseBody<T>(ResponseData responseData, out T parsedResponse) where T : new()
        {
            parsedResponse = new T();
            try
            {
                // 200, 201 and 202 deserialize Data into T, and 204 succeeds with the fresh new
                // T(). Any other code, including the 500 from a failed Request, returns false.
                // Deserialization errors reach the caller.
                if (responseData.Message.StatusCode == HttpStatusCode.OK || responseData.Message.StatusCode == HttpStatusCode.Accepted || responseData.Message.StatusCode == HttpStatusCode.Created)
                {
                    parsedResponse = JsonSerializer.Deserialize<T>(responseData.Data);
                    return true;
                }
                else if (responseData.Message.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
            }
            catch (Exception x)
            {
                throw x;
            }
        
            return false;
        }

        public void AddDefaultHeaders(Dictionary<string, string> headers)
        {
            foreach (KeyValuePair<string, string> header in headers)
                httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
        }
    }
    /// <summary>
    /// Data holds the exception text instead of a body when Request failed.
    /// </summary>
    public class ResponseData
    {
        public HttpResponseMessage Message { get; set; }
        public string Data { get; set; }

        public ResponseData(HttpResponseMessage message, string data)
        {
            this.Message = message;
            this.Data = data;
        }
    }
}
