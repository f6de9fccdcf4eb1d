using Biometric.DeviceClient.Exceptions;
using Biometric.DeviceClient.Models;
using Biometric.DeviceClient.Models.CardInfo;
using Biometric.DeviceClient.Models.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Biometric.DeviceClient
{
    public class HikvisionClient : IDisposable
    {
        private readonly string _password;
        private readonly int _timeout;
        private readonly string _login;
        private readonly string _ip;
        private readonly int _port;
        private HttpClient _client;

        public HikvisionClient(string ip, int port, string login, string pas, int timeout)
        {
            _ip = ip;
            _port = port;
            _login = login;
            _password = pas;
            // Timeouts below 10 seconds are raised to 10, so a caller passing 3 still waits up to
            // 10 seconds per request; the same value drives the face upload, converted to 30 000
            // ms for 30.
            _timeout = timeout > 10 ? timeout : 10;

            // On .NET Framework the handler over HttpWebRequest, as HttpClientHandler is there; Mono's own
            // HttpClientHandler cannot compute a digest answer.
#if NETFRAMEWORK
            HttpClientHandler handler = new WebRequestHandler()
#else
            HttpClientHandler handler = new()
#endif
            {
                Credentials = new CredentialCache()
                {
                     { new Uri($"http://{_ip}:{_port}/"), "Digest", new NetworkCredential(_login, _password) },
                },
            };

            _client = new HttpClient(handler);
            _client.Timeout = TimeSpan.FromSeconds(_timeout);
        }

        /// <summary>
        /// The response is not checked, so this call only fails on transport errors or timeout,
        /// never on a bad status code.
        /// </summary>
        public async Task SecurityCheck()
        {
            HttpResponseMessage response = await _client.GetAsync($"http://{_ip}:{_port}/ISAPI/Security/userCheck");
        }

        /// <summary>
        /// Reads device details as XML and returns only the serial number; a non-success status
        /// throws before any parsing.
        /// </summary>
        public async Task<string> GetSerialNumber()
        {
            using HttpRequestMessage request = new(HttpMethod.Get, $"http://{_ip}:{_port}/ISAPI/System/deviceInfo");

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();

            string xml = await response.Content.ReadAsStringAsync();

            XmlSerializer serializer = new(typeof(DeviceInfo));
            DeviceInfo deviceInfo;
            using (StringReader reader = new(xml))
            {
                deviceInfo = (DeviceInfo)serializer.Deserialize(reader);
            }

            // This guards only a null result from the serializer; malformed XML throws from
            // Deserialize instead.
            if (deviceInfo == null)
                throw new ArgumentException(nameof(deviceInfo));

            return deviceInfo.SerialNumber;
        }

        /// <summary>
        /// Returns the image as a data URI with a fixed image/jpeg prefix, whatever type the server
        /// actually sent.
        /// </summary>
        public async Task<string> DownloadBase64Image(string url)
        {
            using HttpRequestMessage request = new(HttpMethod.Get, url);

            request.Headers.TryAddWithoutValidation("Accept", "image/avif,image/webp,image/apng,image/svg+xml,image/*,*/*;q=0.8");
            request.Headers.TryAddWithoutValidation("Accept-Encoding", "gzip, deflate");

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();

            byte[] byteArray = await response.Content.ReadAsByteArrayAsync();

            var base64String = Convert.ToBase64String(byteArray);
            return "data:image/jpeg;base64," + base64String;
        }

        /// <summary>
        /// Any failure, including timeout, DNS error or refused connection, counts as offline
        /// instead of throwing.
        /// </summary>
        public async Task<bool> IsDeviceOnline()
        {
            try
            {
                Uri requestUri = new($"http://{_ip}:{_port}/ISAPI/System/deviceInfo");
                HttpResponseMessage result = await _client.GetAsync(requestUri);
                return result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task PostEmployee(EmployeeJson employee)
        {
            string json = JsonConvert.SerializeObject(employee);

            using HttpRequestMessage request = new(HttpMethod.Post, $"http://{_ip}:{_port}/ISAPI/AccessControl/UserInfo/Record?format=json");

            request.Content = new StringContent(json);
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();
        }

        public async Task DeleteEmployee(DeleteEmp delete)
        {
            string jsonDelete = JsonConvert.SerializeObject(delete);

            using HttpRequestMessage request = new(HttpMethod.Put, $"http://{_ip}:{_port}/ISAPI/AccessControl/UserInfo/Delete?format=json");

            request.Content = new StringContent(jsonDelete);
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();
        }

        public async Task DeleteFace(DelFaceRecord delete)
        {
            string jsonDelete = JsonConvert.SerializeObject(delete);

            using HttpRequestMessage request = new(HttpMethod.Put, $"http://{_ip}:{_port}/ISAPI/Intelligent/FDLib/FDSearch/Delete?format=json&FDID=1&faceLibType=blackFD");

            request.Content = new StringContent(jsonDelete);
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();
        }

        public async Task<SearchResult> SearchEmployee(SearchEmp search)
        {
            string jsonSearch = JsonConvert.SerializeObject(search);

            using HttpRequestMessage request = new(HttpMethod.Post, $"http://{_ip}:{_port}/ISAPI/AccessControl/UserInfo/Search?format=json");

            request.Content = new StringContent(jsonSearch);
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            // The body is read before the status check so the same content is available for
            // deserializing; on failure the extension method reads it again for the error message.
            var content = await response.Content.ReadAsStringAsync();
            await response.ThrowIfNotSuccsessStatusCode();

            return JsonConvert.DeserializeObject<SearchResult>(content);
        }

        public async Task<ImgResult> GetImg(Img img)
        {
            string jsonImg = JsonConvert.SerializeObject(img);

            using HttpRequestMessage request = new(HttpMethod.Post, $"http://{_ip}:{_port}/ISAPI/Intelligent/FDLib/FDSearch?format=json");

            request.Content = new StringContent(jsonImg);
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            await response.ThrowIfNotSuccsessStatusCode();

            return JsonConvert.DeserializeObject<ImgResult>(content);
        }

        public async Task<AcsEventResponse> GetEvent(AcsEvent search)
        {
            using HttpRequestMessage request = new(HttpMethod.Post, $"http://{_ip}:{_port}/ISAPI/AccessControl/AcsEvent?format=json");

            request.Content = new StringContent(JsonConvert.SerializeObject(search));
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            await response.ThrowIfNotSuccsessStatusCode();

            return JsonConvert.DeserializeObject<AcsEventResponse>(content);
        }

        public async Task SendEmployeeCard(string id, string cardNumber)
        {
            // Every card is written as a normal card; the request uses PUT, so it goes to the
            // record endpoint as a set rather than a create.
            var postCard = new PostCard
            {
                CardInfo = new Models.CardInfo.CardInfo
                {
                    EmployeeNo = id,
                    CardNo = cardNumber,
                    CardType = "normalCard"
                }
            };
            using HttpRequestMessage request = new(HttpMethod.Put, $"http://{_ip}:{_port}/ISAPI/AccessControl/CardInfo/Record?format=json");
            request.Content = new StringContent(JsonConvert.SerializeObject(postCard));
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();
        }

        public async Task<IDictionary<string, string>> SearchCards(IEnumerable<string> employeeIds)
        {
            // Pages through card results 30 at a time; each page gets a fresh search ID and the
            // same employee list.
            int maxResults = 30;
            int searchPosition = 0;
            // Each reply gives the terminal's totalMatches and moves searchPosition past its
            // cards, so pages are read until every match is in.
            int totalMatches = 0;
            IEnumerable<Models.CardInfo.CardInfo> results = new List<Models.CardInfo.CardInfo>();

            do
            {
                var cardSearchRequest = new CardInfoSearchRequest
                {
                    CardInfoSearchCond = new CardInfoSearchCond
                    {
                        MaxResults = maxResults,
                        SearchID = Guid.NewGuid().ToString(),
                        SearchResultPosition = searchPosition,
                        EmployeeNoList = employeeIds.Select(e => new EmployeeNoList { EmployeeNo = e }).ToList(),
                    }
                };
                using HttpRequestMessage request = new(HttpMethod.Post, $"http://{_ip}:{_port}/ISAPI/AccessControl/CardInfo/Search?format=json");
                request.Content = new StringContent(JsonConvert.SerializeObject(cardSearchRequest));
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                HttpResponseMessage response = await _client.SendAsync(request);
                await response.ThrowIfNotSuccsessStatusCode();

                var result = await response.Content.ReadFromJsonAsync<CardInfoSearchResponse>();
                // A null CardInfo list in the response makes Concat throw once results is
                // enumerated.
                results = results.Concat(result.CardInfoSearch.CardInfo);
                searchPosition += result.CardInfoSearch.CardInfo.Count;
                totalMatches = result.CardInfoSearch.TotalMatches;
            }
            while (results.Count() < totalMatches);

            // Cards are grouped by employee number, so an employee holding several cards is
            // mapped to the first card returned.
            return results.GroupBy(e => e.EmployeeNo).ToDictionary(g => g.Key, g => g.First().CardNo);
        }

        /// <summary>
        /// Uploads a face photo plus its JSON record as multipart/form-data through HttpWebRequest,
        /// so it runs synchronously and sets its own Digest credentials and timeout rather than
        /// using _client.
        /// </summary>
        public string SendEmployeeFace(string face, string request)
        {
            // Strips a data-URI prefix such as "data:image/jpeg;base64,"; with no comma, IndexOf
            // returns -1 and the whole string is kept.
            face = face.Substring(face.IndexOf(',') + 1);
            byte[] PostData = Convert.FromBase64String(face);

            MemoryStream ms = new MemoryStream();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"http://{_ip}:{_port}/ISAPI/Intelligent/FDLib/FaceDataRecord?format=json");

            // The boundary comes from the current tick count in hex, so it differs on each call.
            string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            byte[] beginbotierbuf = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            byte[] endbotierbuf = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");

            httpWebRequest.Credentials = new CredentialCache()
                {
                    { new Uri($"http://{_ip}:{_port}/"), "Digest", new NetworkCredential(_login, _password) },
                };
            httpWebRequest.Timeout = _timeout * 1000;
            httpWebRequest.Method = "POST";
            httpWebRequest.Accept = "text/html, application/xhtml+xml,";
            httpWebRequest.Headers.Add("Accept-Language", "zh-CN");
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            httpWebRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
            httpWebRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
            httpWebRequest.Headers.Add("Cache-Control", "no-cache");

            string dispositionHeaderTemplate
                        = "Content-Disposition: form-data; name=\"FaceDataRecord\";\r\n"
                        + "Content-Type: application/json\r\n"
                        + "Content-Length: " + System.Text.Encoding.UTF8.GetByteCount(request).ToString() + "\r\n\r\n";

            byte[] headerTemplateBytes = System.Text.Encoding.UTF8.GetBytes(dispositionHeaderTemplate);
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(request);

            ms.Write(beginbotierbuf, 0, beginbotierbuf.Length);
            ms.Write(headerTemplateBytes, 0, headerTemplateBytes.Length);
            ms.Write(requestBytes, 0, requestBytes.Length);

            // The second part starts with CRLF, ending the JSON part before its boundary; the
            // image length here is the decoded byte count.
            dispositionHeaderTemplate = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"FaceImage\";\r\nContent-Type: image/jpeg\r\nContent-Length: " + PostData.Length.ToString() + "\r\n\r\n";
            headerTemplateBytes = System.Text.Encoding.UTF8.GetBytes(dispositionHeaderTemplate);

            ms.Write(headerTemplateBytes, 0, headerTemplateBytes.Length);
            ms.Write(PostData, 0, PostData.Length);

            // The image part needs a closing CRLF before the final "--boundary--" line or the body
            // is malformed.
            byte[] buf = System.Text.Encoding.ASCII.GetBytes("\r\n");
            ms.Write(buf, 0, buf.Length);
            ms.Write(endbotierbuf, 0, endbotierbuf.Length);

            // ContentLength must be set before GetRequestStream, because the whole multipart body
            // is buffered first and sent with a known length.
            httpWebRequest.ContentLength = ms.Length;
            Stream tempStream = httpWebRequest.GetRequestStream();
            ms.Position = 0L;
            byte[] tempBuffer = new byte[ms.Length];
            ms.Read(tempBuffer, 0, tempBuffer.Length);
            ms.Close();

            tempStream.Write(tempBuffer, 0, tempBuffer.Length);
            tempStream.Close();

            HttpWebResponse httpWebResponse;

            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException webEx)
            {
                using (var response = webEx.Response)
                {
                    // With no response, for example a timeout or refused connection, the original
                    // WebException is rethrown unchanged.
                    if (response == null) throw;
                    var httpResponse = (HttpWebResponse)response;
                    string errorMessage = $"Error code: {httpResponse.StatusCode}";
                    using (Stream data = response.GetResponseStream())
                    using (var reader = new StreamReader(data))
                    {
                        errorMessage += reader.ReadToEnd();
                        // Rethrows with the status code and the device's error body added to the
                        // message, keeping the original as inner exception.
                        throw new WebException(errorMessage, webEx);
                    }
                }
            }

            StreamReader read = new StreamReader(httpWebResponse.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8"));
            string result = read.ReadToEnd();
            read.Close();
            httpWebResponse.Close();
            httpWebRequest.Abort();

            return result;
        }

        /// <summary>
        /// Sets attendance mode to automatic with an attendance status required on each check.
        /// </summary>
        public async Task SetTimeControllButtonSetting()
        {
            var attendanceModeForScanner = new AttendanceModeForScanner
            {
                AttendanceMode = new AttendanceMode
                {
                    Mode = "auto",
                    ReqAttendanceStatus = true
                }
            };

            var url = $"http://{_ip}:{_port}/ISAPI/AccessControl/Configuration/attendanceMode?format=json";
            var content = new StringContent(JsonConvert.SerializeObject(attendanceModeForScanner));

            await SendRequestAsync(url, HttpMethod.Put, content);
        }

        public async Task SetSaveRegisteredPictureSetting()
        {
            var root = new AcsCfgRoot
            {
                AcsCfg = new AcsCfg
                {
                    UploadCapPic = true,
                    SaveCapPic = true,
                    VoicePrompt = false,
                    ShowPicture = true,
                    ShowEmployeeNo = true,
                    ShowName = true,
                    UploadVerificationPic = true,
                    SaveVerificationPic = true,
                    SaveFacePic = true
                }
            };

            var url = $"http://{_ip}:{_port}/ISAPI/AccessControl/AcsCfg?format=json";
            var content = new StringContent(JsonConvert.SerializeObject(root));

            await SendRequestAsync(url, HttpMethod.Put, content);
        }

        public async Task SetCheckInConfiguration(SetAttendanceStatus setAttendanceStatus, int number)
        {
            // number selects which key's attendance setting is changed; it is put straight into
            // the path.
            var url = $"http://{_ip}:{_port}/ISAPI/AccessControl/keyCfg/{number}/attendance?format=json";

            var content = new StringContent(JsonConvert.SerializeObject(setAttendanceStatus));
            await SendRequestAsync(url, HttpMethod.Put, content);
        }

        public async Task SetDeviceInfo(int id, string name)
        {
            var url = $"http://{_ip}:{_port}/ISAPI/System/deviceInfo";

            // The device name becomes "{id}-{name}" with reserved characters removed and is cut to
            // 32 UTF-8 bytes; "7-Main/Gate: A" becomes "7-MainGate A".
            string croppedName = $"{id}-{name}";

            croppedName = RemoveSpecialSymbols(croppedName);
            croppedName = TruncateUtf8ByByteLength(croppedName, 32);
            // Trimming after truncation drops a trailing space left by the cut, so the result can
            // be shorter than 32 bytes but never longer.
            croppedName = croppedName.Trim();

            var setDeviceInfo = new SetDeviceInfo 
            { 
                DeviceID = id,
                DeviceName = croppedName,
            };

            StringContent content = GetXmlAsStringContent(setDeviceInfo);

            await SendRequestAsync(url, HttpMethod.Put, content);
        }

        public async Task SetCurrentTime()
        {
            var time = new Time
            {
                LocalTime = DateTime.Now.ToString("s"),
                TimeZone = $"CST{(DateTimeOffset.Now.Offset < TimeSpan.Zero ? "+" : "-")}{DateTimeOffset.Now.Offset.Duration()}",
                TimeMode = "manual"
            };
            var url = $"http://{_ip}:{_port}/ISAPI/System/time";
            StringContent content = GetXmlAsStringContent(time);

            await SendRequestAsync(url, HttpMethod.Put, content, contentType: "application/xml");
        }

        public async Task SetNotififcationListener(XmlNotificationListenerRoot listener)
        {
            var url = $"http://{_ip}:{_port}/ISAPI/Event/notification/httpHosts";
            StringContent content = GetXmlAsStringContent(listener);
            await SendRequestAsync(url, HttpMethod.Put, content, contentType: "application/xml");
        }

        public async Task CheckNotififcationListenerConnection(XmlNotificationListenerRoot listener)
        {
            // Only the first listener's ID is used in the path; an empty list makes First throw
            // before any request is sent.
            var url = $"http://{_ip}:{_port}/ISAPI/Event/notification/httpHosts/{listener.HttpHostNotification.First().Id}/test";
            StringContent content = GetXmlAsStringContent(listener);
            await SendRequestAsync(url, HttpMethod.Put, content, "application/xml");
        }

        public async Task SetEventStorageConfig(string mode, int period)
        {
            var url = $"http://{_ip}:{_port}/ISAPI/AccessControl/AcsEvent/StorageCfg?format=json";

            var config = new EventStorageConfig
            {
                EventStorageCfg = new EventStorageCfg
                {
                    Mode = mode,
                    Period = period
                }
            };
            var content = new StringContent(JsonConvert.SerializeObject(config));
            await SendRequestAsync(url, HttpMethod.Put, content);
        }

        public async Task SetReaderConfiguration(int recoginationInterval, int authenticationInterval)
        {
            // Only card reader 1 is configured; one interval feeds both the face recognition
            // interval and its timeout.
            var url = $"http://{_ip}:{_port}/ISAPI/AccessControl/CardReaderCfg/1?format=json";

            var config = new ReaderConfig
            {
                CardReaderCfg = new CardReaderCfg
                {
                    Enable = true,
                    FaceRecogizeInterval = recoginationInterval,
                    FaceRecogizeTimeOut = recoginationInterval,
                    IndependSwipeIntervals = authenticationInterval,
                }
            };
            var content = new StringContent(JsonConvert.SerializeObject(config));
            await SendRequestAsync(url, HttpMethod.Put, content);
        }

        /// <summary>
        /// The caller's content is disposed along with the request, so a StringContent cannot be
        /// passed in twice.
        /// </summary>
        private async Task SendRequestAsync(string url, HttpMethod method, StringContent content, string contentType = "application/json")
        {
            using HttpRequestMessage request = new(method, url);
            request.Content = content;
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);

            HttpResponseMessage response = await _client.SendAsync(request);
            await response.ThrowIfNotSuccsessStatusCode();
        }

        /// <summary>
        /// Serializes with the runtime type of obj, so derived types are written in full; the
        /// XmlWriter adds an XML declaration claiming UTF-16 because it writes to a StringWriter.
        /// </summary>
        private StringContent GetXmlAsStringContent<T>(T obj)
        {
            if (obj is null)
                throw new ArgumentNullException(nameof(obj));

            string xmlString = string.Empty;
            XmlSerializer serializer = new(obj.GetType());
            using (StringWriter writer = new())
            using (var xmlWriter = System.Xml.XmlWriter.Create(writer))
            {
                serializer.Serialize(xmlWriter, obj);
                xmlString = writer.ToString();
            }

            return new StringContent(xmlString);
        }

        private string RemoveSpecialSymbols(string input)
        {
            return input.Replace("/", "")
                        .Replace("\\", "")
                        .Replace(":", "")
                        .Replace("*", "")
                        .Replace("'", "")
                        .Replace("\"", "")
                        .Replace("<", "")
                        .Replace(">", "")
                        .Replace("|", "")
                        .Replace("?", "")
                        .Replace("%", "");

        }

        /// <summary>
        /// Counts bytes one UTF-16 char at a time, so a surrogate pair is counted as two
        /// replacement chars of 3 bytes each and can be split in half at the cut.
        /// </summary>
        private string TruncateUtf8ByByteLength(string input, int maxBytes)
        {
            // Empty input or a non-positive limit gives an empty string.
            if (string.IsNullOrEmpty(input) || maxBytes <= 0)
                return string.Empty;

            Encoding utf8 = Encoding.UTF8;
            int totalBytes = 0;
            int count = 0;

            foreach (char c in input)
            {
                int charBytes = utf8.GetByteCount(new[] { c });
                if (totalBytes + charBytes > maxBytes)
                {
                    break;
                }

                totalBytes += charBytes;
                count++;
            }

            return input.Substring(0, count);
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
