using Telsatra.AgiliProve.Core.API.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Reflection;
using Newtonsoft.Json;
using Log4NetAddin = log4net.LogManager;
using log4net.Config;
using log4net;
using BravoTia.AgiliProve.ExcelAddin.Properties;

namespace BravoTia.AgiliProve.ExcelAddin.Helpers
{
    class HttpRequestHelper
    {
        private static ILog logger = Log4NetAddin.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        public static string BaseURL = "http://127.0.0.1:7777/api/";
        /// <summary>
        /// Value is read as milliseconds, so 15000 means 15 seconds.
        /// </summary>
        public static int SocketTimeout = 15000;

        /// <summary>
        /// Статический конструктор
        /// </summary>
        static HttpRequestHelper()
        {
            // проверяем сертификат сервера
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // Added with += to the process-wide callback, so it affects every HTTPS connection in
            // the add-in; a certificate is accepted only when there are no policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                delegate (
                    object se,
                    X509Certificate cert,
                    X509Chain chain,
                    SslPolicyErrors sslerror
                )
                { return sslerror == SslPolicyErrors.None; };

        }

        /// <summary>
        /// Построение запроса
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="dictParams">Параметры</param>
        /// <returns>Полученный запрос</returns>
        public static HttpRequestMessage GetWebRequest(string action, Dictionary<string, string> dictParams)
        {
            // Delegates with a null session, so no TDSessionID header is added.
            return GetWebRequest(action, null, dictParams);
        }

        /// <summary>
        /// Построение запроса
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="sessionId">SessionId пользователя</param>
        /// <param name="dictParams">Параметры</param>
        /// <returns>Полученный запрос</returns>
        public static HttpRequestMessage GetWebRequest(string action, string sessionId, Dictionary<string, string> dictParams)
        {
            // Keys and values are URL-encoded here, unlike the raw-data overloads, which append
            // them as given.
            var url = new StringBuilder();
            url.Append(BaseURL + action);

            // включаем параметры в строку запроса
            if (dictParams != null)
            {
                // The first parameter gets "?" and the rest "&"; an empty dictionary leaves the
                // URL bare.
                var separator = "?";
                foreach (var key in dictParams.Keys)
                {
                    url.Append(separator + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(dictParams[key]));
                    separator = "&";
                }
            }

            // This overload always uses POST with no body, whatever the parameters.
            var request = new HttpRequestMessage(HttpMethod.Post, url.ToString());
            if (!string.IsNullOrEmpty(sessionId))
            {
                request.Headers.Add("TDSessionID", sessionId);
            }
            return request;
        }

        /// <summary>
        /// Построение запроса с передачей необработанных данных
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="dictParams">Параметры</param>
        /// <param name="rawData">Данные</param>
        /// <returns>Полученный запрос</returns>
        public static HttpRequestMessage GetWebRequest(string action, Dictionary<string, string> dictParams, string rawData)
        {
            // Delegates with a null session; a null rawData makes the request a GET.
            return GetWebRequest(action, null, dictParams, rawData);
        }

        /// <summary>
        /// Построение запроса с передачей необработанных данных
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="sessionId">SessionId пользователя</param>
        /// <param name="dictParams">Параметры</param>
        /// <param name="rawData">Данные</param>
        /// <returns>Полученный запрос</returns>
        public static HttpRequestMessage GetWebRequest(string action, string sessionId, Dictionary<string, string> dictParams, string rawData)
        {
            var url = new StringBuilder();
            url.Append(BaseURL + action);

            // включаем параметры в строку запроса
            if (dictParams != null && dictParams.Count > 0)
            {
                var separator = "?";
                foreach (var key in dictParams.Keys)
                {
                    // Keys and values are not encoded, so callers must pass URL-safe text or the
                    // Uri built below may throw or split the query.
                    url.Append(separator + key + "=" + dictParams[key]);
                    separator = "&";
                }
            }

            var request = new HttpRequestMessage();
            request.RequestUri=(new Uri(url.ToString()));
            // POST is chosen only when rawData is non-null; an empty string still sends a POST
            // with an empty body.
            if (rawData != null)
            {
                request.Method = HttpMethod.Post;
                request.Content = new StringContent(rawData, Encoding.UTF8, "text/plain");
            }
            else
            {
                request.Method = HttpMethod.Get;
            }

            if (!string.IsNullOrEmpty(sessionId))
            {
                request.Headers.Add("TDSessionID", sessionId);
            }
            return request;
        }

        /// <summary>
        /// Построение запроса с передачей необработанных данных
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="sessionId">SessionId пользователя</param>
        /// <param name="dictParams">Параметры</param>
        /// <param name="rawData">Данные</param>
        /// <param name="fileNames">Набор имен файлов, которые будут переданы серверу</param>
        /// <returns>Полученный запрос</returns>
        public static HttpRequestMessage GetWebRequest(string action, string sessionId, Dictionary<string, string> dictParams, string rawData, List<string> fileNames)
        {
            var url = new StringBuilder();
            url.Append(BaseURL + action);

            // включаем параметры в строку запроса
            if (dictParams != null && dictParams.Count > 0)
            {
                var separator = "?";
                foreach (var key in dictParams.Keys)
                {
                    url.Append(separator + key + "=" + dictParams[key]);
                    separator = "&";
                }
            }

            var request = new HttpRequestMessage();
            request.RequestUri=(new Uri(url.ToString()));
            // A fixed boundary is used; file content that contains this sequence would break the
            // multipart parsing.
            var content = new MultipartFormDataContent("--------boundary--------");
            // fileNames must not be null; each path is opened now and its stream stays open until
            // the content is disposed.
            foreach (var fileName in fileNames)
            {
                // The part's file name is the file name of the path.
                content.Add(CreateFileContent(fileName, Path.GetFileName(fileName), "application/octet-stream"));
            }
            // rawData must not be null here, since StringContent rejects null.
            content.Add(new StringContent(rawData), "rawData");

            request.Method = HttpMethod.Post;
            request.Content = content;

            if (!string.IsNullOrEmpty(sessionId))
            {
                request.Headers.Add("TDSessionID", sessionId);
            }
            return request;
        }

        /// <summary>
        /// Обработка запроса
        /// </summary>
        /// <param name="httpRequestMessage">Запрос</param>
        /// <returns>Ответ запроса</returns>
		public static HttpResponseMessage SendRequest(HttpRequestMessage httpRequestMessage)        
        {
            // SocketTimeout is read as milliseconds; see the field above.
            return SendRequest(httpRequestMessage, TimeSpan.FromMilliseconds(SocketTimeout));
        }

        /// <summary>
        /// Обработка запроса с указанием времени таймаута
        /// </summary>
        /// <param name="httpRequestMessage">Запрос</param>
        /// <param name="timeoutValue">Таймаут</param>
        /// <returns>Ответ на запрос</returns>
        public static HttpResponseMessage SendRequest(HttpRequestMessage httpRequestMessage, TimeSpan timeoutValue)
        {
            // A new client per call; disposing it at the end of the using block also disposes the
            // request and its content, so a request cannot be sent twice.
            var httpClient = new HttpClient();
            httpClient.Timeout = timeoutValue;
            using (var client = httpClient)
            {
                // Blocks on .Result, so failures surface as AggregateException, and a call from a
                // UI thread with a synchronization context can deadlock.
                return client.SendAsync(httpRequestMessage).Result;
            }
        }

        private static StreamContent CreateFileContent(string filePath, string fileName, string contentType)
        {
            // FileMode.Open throws if the file is missing; the stream is owned by the returned
            // content.
            var fileContent = new StreamContent(new FileStream(filePath, FileMode.Open))
            {
                Headers =
			        {
                        ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "file",
                            FileName = fileName
                        },
                        ContentType = new MediaTypeHeaderValue(contentType)
			        }
            };

            return fileContent;
        }

    }
}
