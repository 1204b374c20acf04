/*
 * Talks to a server's REST API under "/api/ExcelAddin/" on behalf of the Excel add-in, sending
 * every call through the shared HttpRequestHelper and returning JSON-deserialized results. Ping
 * must run first because it sets the helper's BaseURL that every later request is built on. Login
 * then stores the session id from the response header, and the later calls pass it along. Failures
 * are not thrown to the caller but turned into false, null or "" results, with text appended to an
 * optional StringBuilder the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data.Model.SApiHelper;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin.Helpers;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace BravoTia.AgiliProve.ExcelAddin.Rest
{
    /// <summary>
    /// Keeps one session id per instance, so a single instance should carry one user's sequence of
    /// Ping, Login, work calls and Logout.
    /// </summary>
    [AnalyzeLogging]
    internal class HttpRestService
    {

        #region private members
        /// <summary>
        /// Protocol number this client speaks; Ping compares it with the server's
        /// ExcelProtocolVersion and asks the user whether to go on when they differ.
        /// </summary>
        private const int EXCEL_PROTOCOL_VERSION = 1;
        /// <summary>
        /// Null until Login succeeds, then the first TDSessionID header value; sent with every call
        /// after Login and reset to "" by Logout.
        /// </summary>
        private string sessionId;

        /// <summary>
        /// Logger named after the declaring type's full name, found by reflection so the line works
        /// unchanged in any class.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #region private methods

        /// <summary>
        /// This function is used to create the multipart/form-data content string
        /// </summary>
        /// <param name="filePath">The full file path</param>
        /// <returns>The StreamContent to be used and added to the multipart/form-data content object</returns>
        private static StreamContent CreateFileContent(string filePath,string fileName,  string contentType)
        {
            // Opens the file for reading and wraps it as one multipart part; the FileStream is
            // owned by the returned StreamContent and is closed when that content is disposed.
            _logger.Trace("CreateFileContent::filePath(" + LogParam(filePath) + ")  fileName(" + LogParam(fileName) + ")  contentType(" + LogParam(contentType) + ")");
            // FileMode.Open throws if the file does not exist, so the caller gets a
            // FileNotFoundException rather than an empty part.
            FileStream fs = new FileStream(filePath, FileMode.Open);
            var fileContent = new StreamContent(fs);
            // Produces a header of the form form-data; name="files"; filename="report.xlsx", the
            // part name under which the server reads uploaded files.
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"files\"",
                FileName = "\"" + fileName + "\"" // the extra quotes are key here
            };
            // The caller-supplied MIME type goes through MediaTypeHeaderValue, which throws on a
            // malformed value.
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return fileContent;
        }

        #endregion private methods

        #endregion private methods

        #region private attributes

        /// <summary>
        /// User Id used to Log in
        /// </summary>
        string userId = "";

        #endregion private attributes
        #region public members
        /// <summary>
        /// Domain and project pairs the server returned at login; stays null until a Login call
        /// succeeds.
        /// </summary>
        public List<DomainProject> DomainProjectList;

        public HttpRestService()
        {
            _logger.Trace("<constructor>HttpRestService::");
            // Copies the configured socket timeout into the shared helper before any request is
            // built, so it governs later requests that do not pass their own timeout.
            HttpRequestHelper.SocketTimeout = Properties.Settings.Default.SocketTimeout;
        }
        #endregion public members

        #region public properties

        /// <summary>
        /// Gets or sets the Server URL.
        /// </summary>
        /// <value>The Server URL.</value>
        public string ServerUrl { get; set; }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Check Server availability by ping calling
        /// </summary>
        /// <returns>True: Server OK, other False</returns>
        public bool Ping(string url, StringBuilder ErrorMessage, out string almUrl)
        {
            _logger.Trace("Ping::url(" + LogParam(url) + ")  ErrorMessage(" + LogParam(ErrorMessage) + ")");
            // The out value has to be assigned on every path, including the exception paths, so it
            // starts empty.
            almUrl = "";
            try
            {
                HttpRequestHelper.BaseURL = url+"/api/ExcelAddin/"; ;           

                // Create ping request
                try
                {
                    var nameValueCollection = new Dictionary<string, string>();
                    // Ping takes no parameters, so the dictionary is empty.
                    var webRequest = HttpRequestHelper.GetWebRequest("Ping", nameValueCollection);
                    using (var response = HttpRequestHelper.SendRequest(webRequest))
                    {
                        // Blocking on .Result wraps a failed read in an AggregateException, which
                        // the outer handler unpacks.
                        var pingResponse = JsonConvert.DeserializeObject<PingResponse>(response.Content.ReadAsStringAsync().Result);
                        // Set before any version check, so the caller gets the server's URL even
                        // when Ping returns false after a mismatch.
                        almUrl = pingResponse.ServerURL;
                        //this is a check to make sure we are running the correct version of the addin and the server
                        var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        // With the SkipVersionCheck setting on, the protocol comparison and its
                        // dialog are skipped and the ping counts as a success.
                        if (Properties.Settings.Default.SkipVersionCheck)
                        {
                            return true;
                        }
                        var protocolVersion = pingResponse.ExcelProtocolVersion;
                        // For example a server reporting protocol 2 against this client's 1 shows
                        // the dialog, while equal numbers fall through to success.
                        if (!EXCEL_PROTOCOL_VERSION.Equals(protocolVersion))
                        {
                            // Only a Yes answer continues to the true result below; No or closing
                            // the box makes Ping report failure.
                            if (MessageBox.Show($"The server is version {pingResponse.Version} and this tool is version {currentVersion}\n\nServer Protocol Version: {protocolVersion} and this tool {EXCEL_PROTOCOL_VERSION} \n\nDo you want to continue anyway?", "Version Mismatch", MessageBoxButtons.YesNo) != DialogResult.Yes)
                            {
                                return false;
                            }
                        }
                    }
                }
                catch (HttpRequestException E)
                {
                    // The caller may pass null when it does not want error text.
                    if (ErrorMessage != null)
                    {
                        ErrorMessage.AppendLine(E.Message);
                    }
                    return false;
                }
                return true;
            }
            catch (AggregateException aEx)
            {
                // Each inner failure's message goes on its own line, and when it has an inner
                // exception, that message follows, indented three spaces.
                foreach (var ex in aEx.InnerExceptions)
                {
                    ErrorMessage.AppendLine(ex.Message);
                    if (ex.InnerException != null)
                    {
                        ErrorMessage.AppendLine("   " + ex.InnerException.Message);
                    }

                }
                return false;
            }
            catch (Exception E)
            {
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(E.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Login user
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="password">The user password</param>
        /// <returns><value>true</value> if successful; <value>false</value> otherwise</returns>
        public bool Login(string userId, string password, StringBuilder ErrorMessage = null)
        {
            _logger.Trace("Login::userId(" + LogParam(userId) + ")  password(***)  ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                // Sent as plain parameters, with inClear as the string "True" from bool.ToString.
                var nameValueCollection = new Dictionary<string, string>();
                nameValueCollection.Add("userId", userId);
                nameValueCollection.Add("password", password);
                nameValueCollection.Add("inClear", true.ToString());
                // Uses the login request.

                var webRequest = HttpRequestHelper.GetWebRequest("Login", nameValueCollection);
                var response = HttpRequestHelper.SendRequest(webRequest);
                // OK, Unauthorized and all other statuses each produce their own result and
                // message.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // Retains the session established through the login.
                        sessionId = response.Headers.GetValues("TDSessionID").First();
                        this.userId = userId;
                        // The using block disposes the response once its body has been read into
                        // the project list.
                        using (var resp = response)
                        {
                            var result = response.Content.ReadAsStringAsync().Result;
                            this.DomainProjectList = JsonConvert.DeserializeObject<List<DomainProject>>(result);
                        }
                        return true;
                    case HttpStatusCode.Unauthorized:
                        // A 401 means the server rejected the user id or password; the message
                        // names the base URL and the user.
                        ErrorMessage.AppendLine("Could not connect to " + HttpRequestHelper.BaseURL + " with user '" + userId + "' with the given password.");
                        return false;
                    default:
                        // Any other status is reported with its code and reason, followed by the
                        // raw body when one is present.
                        ErrorMessage.AppendLine($"Invalid return status from Server: {response.StatusCode} : {response.ReasonPhrase}");
                        if (response.Content != null)
                        {
                            string json = response.Content.ReadAsStringAsync().Result;                            
                            ErrorMessage.AppendLine("Raw Result: " + json);
                        }
                        return false;
                }

            }
            catch (WebException E)
            {
                // Handles a failure raised as WebException and reads the status from its response.
                var webResponse = (HttpWebResponse)E.Response;
                if (ErrorMessage != null)
                {
                    if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The password is masked with one asterisk per character, so "abc" shows
                        // as "***".
                        ErrorMessage.AppendLine("Probelm with Login credentials: User <" + userId + ">, Password <" + new string('*', password.Length) + ">");
                    }
                    else
                    {
                        ErrorMessage.AppendLine(E.Message);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure, such as malformed JSON in the project list, is reported by
                // its message.
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(ex.Message);
                }
                return false;
            }
        }


        /// <summary>
        /// Logout user
        /// </summary>
        public void Logout(StringBuilder ErrorMessage = null)
        {
            _logger.Trace("Logout::ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();
                // Uses the logout request.
                var webRequest = HttpRequestHelper.GetWebRequest("Logout", sessionId, nameValueCollection);
                var response = HttpRequestHelper.SendRequest(webRequest);
                // Cleared once the request returns without an exception; the response status is
                // not checked. Only WebException is caught here, so other exceptions reach the
                // caller.
                sessionId = "";
            }
            catch (WebException E)
            {
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(E.Message);
                }
            }
        }

        /// <summary>
        /// Connect with given domain and project
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        public bool ConnectDomainProject(string domain, string project, StringBuilder ErrorMessage = null)
        {
            _logger.Trace("ConnectDomainProject::domain(" + LogParam(domain) + ")  project(" + LogParam(project) + ")  ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();
                // Selects the domain and project for the current session; the values come from the
                // list Login filled.
                nameValueCollection.Add("domain", domain);
                nameValueCollection.Add("project", project);

                // Uses the Connect Service.
                var webRequest = HttpRequestHelper.GetWebRequest("Connect", sessionId, nameValueCollection);
                var response = HttpRequestHelper.SendRequest(webRequest);
                // On any status other than OK, the server's body is added after the status line so
                // its error text reaches the user.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    var exception = response.Content.ReadAsStringAsync().Result;
                    ErrorMessage.AppendLine($"Invalid return status from Server: {response.StatusCode} : {response.ReasonPhrase}\r\n\r\n{exception}");
                    return false;
                }

                return true;
            }
            catch (WebException E)
            {
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(E.Message);
                }
                return false;
            }
            catch (AggregateException aEx)
            {
                foreach (var ex in aEx.InnerExceptions)
                {
                    ErrorMessage.AppendLine(ex.Message);
                    if (ex.InnerException != null)
                    {
                        ErrorMessage.AppendLine("   " + ex.InnerException.Message);
                    }

                }
                return false;
            }
            catch (Exception ex)
            {
                // Failures outside the two handlers above go only to the console, and ErrorMessage
                // is left unchanged.
                Console.WriteLine(ex.ToString());
                Console.WriteLine(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Disconnect from authentication service context
        /// </summary>
        /// <returns>True if successful, False otherwise</returns>
        public bool Disconnect(StringBuilder ErrorMessage = null)
        {
            _logger.Trace("Disconnect::ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();

                // Uses the session id from Login; the session itself is not cleared here, unlike
                // in Logout.
                var webRequest = HttpRequestHelper.GetWebRequest("Disconnect", sessionId, nameValueCollection);
                var response = HttpRequestHelper.SendRequest(webRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    // The null-conditional call lets a caller that passed no builder still get a
                    // plain false.
                    ErrorMessage?.AppendLine($"Invalid return status from Server: {response.StatusCode} : {response.ReasonPhrase}");
                    return false;
                }
            }
            catch (AggregateException aEx)
            {
                foreach (var ex in aEx.InnerExceptions)
                {
                    ErrorMessage.AppendLine(ex.Message);
                    if (ex.InnerException != null)
                    {
                        ErrorMessage.AppendLine("   " + ex.InnerException.Message);
                    }

                }
                return false;
            }
            catch (WebException E)
            {
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(E.Message);
                }
                return false;
            }
        }

        public ImportData AnalyzeData(ImportData importData, StringBuilder ErrorMessage = null)
        {
            _logger.Trace("AnalyzeData::importData(" + LogParam(importData) + ")  ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();
                // The whole import payload is serialized to JSON as the request body; the
                // dictionary stays empty.
                var webRequest = HttpRequestHelper.GetWebRequest("AnalyzeData", sessionId, nameValueCollection, JsonConvert.SerializeObject(importData));
                // A TimeSpan of 0 hours, 30 minutes, 0 seconds gives analysis up to 30 minutes in
                // place of the shorter default.
                var response = HttpRequestHelper.SendRequest(webRequest, new TimeSpan(0,30,00));
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // Success returns the server's copy of the import data, which can differ
                        // from the object passed in.
                        return JsonConvert.DeserializeObject<ImportData>(response.Content.ReadAsStringAsync().Result);
                    case HttpStatusCode.BadRequest:
                        var err = response.Content.ReadAsStringAsync().Result;
                        // A 400 body is read as an ErrorModel: its Message line comes first, then
                        // each additional message indented four spaces.
                        var errorModel = JsonConvert.DeserializeObject<ErrorModel>(err);
                        ErrorMessage?.AppendLine(errorModel.Message);
                        foreach (var message in errorModel.AdditionalMessages)
                        {
                            ErrorMessage?.AppendLine("    " + message);
                        }
                        // null tells the caller the analysis failed; the reason is only in
                        // ErrorMessage.
                        return null;
                    default:
                        ErrorMessage?.AppendLine($"Invalid return status from Server: {response.StatusCode} : {response.ReasonPhrase}");
                        return null;
                }
            }
            catch (AggregateException aEx)
            {
                foreach (var ex in aEx.InnerExceptions)
                {
                    ErrorMessage.AppendLine(ex.Message);
                    if (ex.InnerException != null)
                    {
                        ErrorMessage.AppendLine("   " + ex.InnerException.Message);
                    }

                }
                return null;
            }
            catch (WebException E)
            {
                // The same ErrorModel formatting is applied when the 400 arrives as a
                // WebException, reading the body straight from the response stream.
                var webResponse = (HttpWebResponse)E.Response;
                if (webResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var resp = new StreamReader(E.Response.GetResponseStream()))
                    {
                        var mess = JsonConvert.DeserializeObject<ErrorModel>(resp.ReadToEnd());
                        ErrorMessage.AppendLine(mess.Message);
                        foreach (var message in mess.AdditionalMessages)
                        {
                            ErrorMessage.AppendLine("    " + message);
                        }
                    }
                }
                else
                {
                    // Other statuses are reported as code and description only.
                    ErrorMessage.AppendLine($"{webResponse.StatusCode} : {webResponse.StatusDescription}");
                }
                return null;
            }
        }

        public ImportData ProcessData(ImportData importData, StringBuilder ErrorMessage = null)
        {
            _logger.Trace("ProcessData::importData(" + LogParam(importData) + ")  ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();
                // Same flow as AnalyzeData but for the ProcessData action, and with no ErrorModel
                // parsing, so a 400 gets only the generic status line.
                var webRequest = HttpRequestHelper.GetWebRequest("ProcessData", sessionId, nameValueCollection, JsonConvert.SerializeObject(importData));
                // Processing gets the same 30-minute allowance as analysis.
                var response = HttpRequestHelper.SendRequest(webRequest, new TimeSpan(0, 30, 00));
                if(response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<ImportData>(response.Content.ReadAsStringAsync().Result);
                }
                ErrorMessage?.AppendLine($"Invalid return status from Server: {response.StatusCode} : {response.ReasonPhrase}");
                return null;

            }
            catch (AggregateException aEx)
            {
                foreach (var ex in aEx.InnerExceptions)
                {
                    ErrorMessage.AppendLine(ex.Message);
                    if (ex.InnerException != null)
                    {
                        ErrorMessage.AppendLine("   " + ex.InnerException.Message);
                    }

                }
                return null;
            }
            catch (WebException E)
            {
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(E.Message);
                }
                return null;
            }
        }


        public ImportData ProcessDataWAttachments(ImportData importData, List<string> fileNames, StringBuilder ErrorMessage = null)
        {
            _logger.Trace("ProcessDataWAttachments::importData(" + LogParam(importData) + ")  fileNames(" + LogParam(fileNames) + ")  ErrorMessage(" + LogParam(ErrorMessage) + ")");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();
                // The list of file names goes to the helper together with the JSON payload; this
                // method does not open the files itself.
                var webRequest = HttpRequestHelper.GetWebRequest("ProcessDataWAttach", sessionId, nameValueCollection, JsonConvert.SerializeObject(importData), fileNames);
                var response = HttpRequestHelper.SendRequest(webRequest, new TimeSpan(0, 30, 00));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<ImportData>(response.Content.ReadAsStringAsync().Result);
                }
                // A non-OK status gives null with a status line, the same as in ProcessData.
                ErrorMessage?.AppendLine($"Invalid return status from Server: {response.StatusCode} : {response.ReasonPhrase}");
                return null;

            }
            catch (AggregateException aEx)
            {
                foreach (var ex in aEx.InnerExceptions)
                {
                    ErrorMessage.AppendLine(ex.Message);
                    if (ex.InnerException != null)
                    {
                        ErrorMessage.AppendLine("   " + ex.InnerException.Message);
                    }

                }
                return null;
            }
            catch (WebException E)
            {
                if (ErrorMessage != null)
                {
                    ErrorMessage.AppendLine(E.Message);
                }
                return null;
            }
        }

        public string Allowed()
        {
            _logger.Trace("Allowed::");
            try
            {
                var nameValueCollection = new Dictionary<string, string>();
                // Passes null for the body, so the request carries only the session id.
                var webRequest = HttpRequestHelper.GetWebRequest("ModulesAllowed", sessionId, nameValueCollection, null);
                var response = HttpRequestHelper.SendRequest(webRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The server replies with a JSON string literal, so deserializing it to string
                    // strips the quotes and escapes.
                    return JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);
                }

                // Any status other than OK gives an empty string.
                return "";

            }
            catch
            {
                // Any exception also gives "", so callers cannot tell a failed call from a server
                // that sent an empty value.
                return "";
            }
        }


        #endregion public methods
    }
}
