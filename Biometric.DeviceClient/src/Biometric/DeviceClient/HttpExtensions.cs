/*
 * Turns a failed HTTP response into an exception that carries both bodies. A 401 whose body parses
 * as user-check XML becomes InvalidCredentialsException with its lock details, and every other
 * failure becomes a WebException with the status, the request body and the response body. That
 * includes a 401 whose body cannot be parsed.
 */
using Biometric.DeviceClient.Exceptions;
using Biometric.DeviceClient.Models.Responses;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Biometric.DeviceClient
{
    public static class HttpExtensions
    {
        public static async Task ThrowIfNotSuccsessStatusCode(this HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                string requestBody;
                // The request content is read again after sending; null content, as on a GET,
                // gives an empty request body in the message.
                if (response.RequestMessage?.Content != null)
                {
                    requestBody = await response.RequestMessage.Content.ReadAsStringAsync();
                }
                else
                {
                    requestBody = string.Empty;
                }

                string responseBody = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    ThrowIfMessageParsed(response, responseBody);
                }

                throw new WebException($"Not successful status code: {response.StatusCode}, details: request body: {requestBody} , response body: {responseBody}");
            }
        }

        /// <summary>
        /// Only the credentials exception escapes; any parse error from the serializer is
        /// swallowed, so the caller falls through to the generic WebException.
        /// </summary>
        private static void ThrowIfMessageParsed(this HttpResponseMessage response, string responseBody)
        {
            try
            {
                XmlSerializer serializer = new(typeof(UserCheck));

                using (StringReader reader = new(responseBody))
                {
                    var userCheck = (UserCheck)serializer.Deserialize(reader);
                    throw new InvalidCredentialsException(userCheck.RetryLoginTime, userCheck.LockStatus == "lock", userCheck.UnlockTime, responseBody);
                }
            }
            catch (InvalidCredentialsException)
            {
                throw;
            }
            catch (Exception) { }
        }
    }
}
