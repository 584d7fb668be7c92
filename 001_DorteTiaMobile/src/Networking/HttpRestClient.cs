/*
 * Sends an object as JSON in a POST request and reads the JSON reply back into a typed result.
 * PostHttpAsync checks IsConnected, builds a new HttpClient for each call with a JSON Accept
 * header, serializes the payload, then checks the status and deserializes the body.
 * NotConnectedException is thrown only when IsConnected is false.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace DorteTia.Mobile.Networking
{
    [DataContract()]
    class NotConnectedException : Exception
    {
        public NotConnectedException()
        {
        }

        public NotConnectedException(string message) : base(message)
        {
        }

        public NotConnectedException(string message, Exception innerException) :base(message, innerException)
        {
        }
    }

    public class HttpRestClient
    {
        public bool IsConnected
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// TData must be a class with a parameterless constructor, and a null data is sent as the
        /// JSON text null. Any failure inside the try block is written to debug output and returns
        /// default(TResult), so a null result may mean either a failure or a null reply. That
        /// includes a non-success status, a network error or JSON that can't be read.
        /// </summary>
        public async Task<TResult> PostHttpAsync<TData, TResult>(string baseAddress, string requestUri, TData data = null) where TData : class , new()
        {
            if (!IsConnected)
                throw new NotConnectedException();

            using (var httpClient = new HttpClient())
            {
                // This line is outside the try block, so a baseAddress that is not an absolute URI
                // throws to the caller. Otherwise requestUri is resolved relative to this base.
                httpClient.BaseAddress = new Uri(baseAddress);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var json = JsonConvert.SerializeObject(data);
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");

                try
                {
                    var httpResponse = await httpClient.PostAsync(requestUri, httpContent);
                    httpResponse.EnsureSuccessStatusCode();
                    var content = await httpResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<TResult>(content);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                    return default(TResult);
                }
            }
        }
    }
}
