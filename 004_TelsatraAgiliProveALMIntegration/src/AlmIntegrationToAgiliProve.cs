/*
 * Wraps a remote HTTP service for one user session, turning each public method into a single
 * blocking POST to an "AlmIntegration/..." route relative to the base address given to the
 * constructor. The constructor stores the session context, and TestConnection pings the service,
 * keeps the decoded Message2 of its reply in encodeString and installs a "TDIntegration" default
 * header that GetKey builds from that string and the session values. Every request method refuses
 * to run while encodeString is empty. Some refresh the ping first through TestConnection(false);
 * the rest depend on an earlier successful ping. Query strings come from GetUrl, JSON replies are
 * read on success, and any other status becomes an ArgumentException.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.ALM.Integration.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Web;
using System.Windows.Forms;
using IDoSignatureData = Telsatra.AgiliProve.Core.API.Interfaces.DAL.IDoSignatureData;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// One instance serves one session, because the header added after a ping carries this
    /// instance's user, domain, project and session ids. The single HttpClient and its default
    /// headers are shared by every call made through the instance.
    /// </summary>
    [AnalyzeLogging]
    public class AlmIntegrationToAgiliProve
    {
        #region Properties
        /// <summary>
        /// Null until the first successful ping, and replaced by each later one. The "not setup
        /// properly" checks test it, and GetKey uses it both as the first joined part and as the
        /// encoding key.
        /// </summary>
        private string encodeString = null;
        /// <summary>
        /// Starts at the Unix epoch, so the first age check already exceeds 60 seconds. Each
        /// successful ping resets it.
        /// </summary>
        private DateTime lastTest = new DateTime(1970, 1, 1);
        /// <summary>
        /// Created per instance, with BaseAddress set in the constructor. Every method here reuses
        /// it, so the TDIntegration header set in TestConnection goes out on each later request.
        /// </summary>
        System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient();
        private string serverUrl = "";
        private string userId = "";
        private string puid = "";
        private string domainName = "";
        private string projectName = "";
        private string loginSessionId = "";
        private string projectSessionId = "";
        #endregion

        #region Constructor
        public AlmIntegrationToAgiliProve(string agiliProveUrl, string serverUrl, string userName, string puid, string domainName,
            string projectName, string loginSessionId, string projectSessionId

            )
        {
            // The two session ids are written as *** rather than their values, while the other
            // arguments go through LogParam.
            _logger.Trace($"<constructor>{nameof(AlmIntegrationToAgiliProve)}::{nameof(agiliProveUrl)}({agiliProveUrl.LogParam()})  " +
               $"{nameof(serverUrl)}({serverUrl.LogParam()})  {nameof(userName)}({userName.LogParam()})  {nameof(puid)}({puid.LogParam()})  " +
               $"{nameof(domainName)}({domainName.LogParam()})  {nameof(projectName)}({projectName.LogParam()})  {nameof(loginSessionId)}(***)  " +
               $"{nameof(projectSessionId)}(***)");

            // These values are kept for the whole life of the instance. GetKey and the query
            // strings of several calls read them, so they cannot change without creating a new
            // instance.
            this.serverUrl = serverUrl;
            userId = userName;
            this.puid = puid;
            this.domainName = domainName;
            this.projectName = projectName;
            this.loginSessionId = loginSessionId;
            this.projectSessionId = projectSessionId;

             _httpClient.BaseAddress = new Uri(agiliProveUrl);

        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Pings the service and refreshes the key header, at most once a minute unless force is
        /// true. For example, a last ping at 10:00:00 and a call at 10:00:45 sends nothing, while a
        /// call at 10:01:01 (61 s &gt; 60) pings again. Exactly 60 seconds does not count as stale.
        /// An empty encodeString always triggers a ping.
        /// </summary>
        public void TestConnection(bool force = false)
        {
            _logger.Trace($"{nameof(TestConnection)}::{nameof(force)}({force.LogParam()})");

             // keepalive
             if (force || (string.IsNullOrEmpty(encodeString) || DateTime.Now.Subtract(lastTest).TotalSeconds > 60))
            {

                try
                {
                    // The dictionary stays empty, so GetUrl returns the bare route with no query
                    // string.
                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    // Blocking on .Result makes the whole call synchronous. A transport failure
                    // surfaces as an AggregateException wrapping the HttpClient error.
                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/Ping", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // ReadFromJsonAsync uses System.Text.Json with web defaults, so property
                        // names match case-insensitively. A JSON null body leaves gm null, and the
                        // next line then throws NullReferenceException.
                        Telsatra.AgiliProve.Core.API.Models.GenericMessage gm = response.Content.ReadFromJsonAsync<Telsatra.AgiliProve.Core.API.Models.GenericMessage>().Result;

                        // encodeString must be assigned before GetKey runs two lines below,
                        // because GetKey throws while it is still null. The fixed literal is the
                        // decode key handed to SimpleDecode.
                        encodeString = gm.Message2.SimpleDecode("AgiliProve");
                        // Only a successful ping moves the timestamp, so after a failure the next
                        // TestConnection(false) tries again straight away.
                        lastTest = DateTime.Now;
                        // save api key in headers
                        if (_httpClient.DefaultRequestHeaders.Contains("TDIntegration"))
                        {
                            // HttpHeaders.Add appends a further value to an existing header
                            // instead of replacing it. Removing first keeps exactly one current
                            // key on the client after each re-ping.
                            _httpClient.DefaultRequestHeaders.Remove("TDIntegration");
                        }
                        // From here on, every request sent by this client carries the key built
                        // from the just-decoded string and the session values.
                        _httpClient.DefaultRequestHeaders.Add("TDIntegration", GetKey());
                    }
                    else
                    {
                        // On a non-success status, the previous encodeString and header stay as
                        // they were, and lastTest is not advanced.
                        throw new ArgumentException("Error in Integration Test");
                    }

                }
                catch (Exception)
                {
                    // The bare throw passes the original exception on unchanged with its stack
                    // trace, so callers see the same error as without the try.
                    throw;
                }
            }
        }

        /// <summary>
        /// Deactivates signatures on one entity for the session user, passing everything in the
        /// query string with an empty body. It does not call TestConnection, so it needs an earlier
        /// successful ping, and the header may be older than 60 seconds.
        /// </summary>
        public List<ISignatureSimple> DeactivateSignatures(string entityType, string entityId, string ignoreMeaning)
        {
            _logger.Trace($"{nameof(DeactivateSignatures)}::{nameof(entityType)}({entityType.LogParam()})  {nameof(entityId)}({entityId.LogParam()})  {nameof(ignoreMeaning)}({ignoreMeaning.LogParam()})");

             // An empty encodeString means no ping has succeeded on this instance yet, and the
             // method throws the plain Exception in the else branch without sending anything.
             if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    // puid and UserId come from the constructor; the remaining keys come from the
                    // arguments.
                    dictParams.Add("puid", puid);

                    dictParams.Add("UserId", userId);
                    // Calling ToString on a null entityType throws NullReferenceException before
                    // any request is sent.
                    dictParams.Add("EntityType", entityType.ToString());
                    dictParams.Add("EntityId", entityId);
                    // A null ignoreMeaning is still sent, as "IgnoreMeaning=" with no value,
                    // because GetUrl turns a null into an empty string.
                    dictParams.Add("IgnoreMeaning", ignoreMeaning);
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/DeactivateSignatures", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string strResult = response.Content.ReadAsStringAsync().Result;
                        // TypeNameHandling.None makes Json.NET ignore any $type metadata in the
                        // reply, so every element is built as the concrete SignatureSimple.
                        var dSigs = JsonConvert.DeserializeObject<List<Telsatra.AgiliProve.ALM.API.Models.Signature.SignatureSimple>>(strResult, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        // The copy is needed because List<SignatureSimple> cannot be returned as
                        // List<ISignatureSimple>. A reply body of JSON null leaves dSigs null, and
                        // this constructor then throws ArgumentNullException.
                        return new List<ISignatureSimple>(dSigs);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/DeactivateSignatures > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Same route and flow as the three-argument overload, with one more query key,
        /// IncludeMeaning. Either meaning filter may be null and then goes out as an empty value.
        /// </summary>
        public List<ISignatureSimple> DeactivateSignatures(string entityType, string entityId, string includeMeaning, string ignoreMeaning)
        {
            _logger.Trace($"{nameof(DeactivateSignatures)}::{nameof(entityType)}({entityType.LogParam()})  {nameof(entityId)}({entityId.LogParam()})  {nameof(includeMeaning)}({includeMeaning.LogParam()})  {nameof(ignoreMeaning)}({ignoreMeaning.LogParam()})");
            
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("EntityType", entityType.ToString());
                    dictParams.Add("EntityId", entityId);
                    dictParams.Add("IgnoreMeaning", ignoreMeaning);
                    dictParams.Add("IncludeMeaning", includeMeaning);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/DeactivateSignatures", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string strResult = response.Content.ReadAsStringAsync().Result;
                        var dSigs = JsonConvert.DeserializeObject<List<Telsatra.AgiliProve.ALM.API.Models.Signature.SignatureSimple>>(strResult, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return new List<ISignatureSimple>(dSigs);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/DeactivateSignatures > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Deactivates one signature by id. It returns the signatures listed in the reply, not a
        /// flag, and like the other deactivation calls it relies on an earlier ping.
        /// </summary>
        public List<ISignatureSimple> DeactivateSignature(string sigId)
        {
            _logger.Trace($"{nameof(DeactivateSignature)}::{nameof(sigId)}({sigId.LogParam()})");

             if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("SigId", sigId);


                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/DeactivateSignature", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string strResult = response.Content.ReadAsStringAsync().Result;
                        var dSigs = JsonConvert.DeserializeObject<List<Telsatra.AgiliProve.ALM.API.Models.Signature.SignatureSimple>>(strResult, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return new List<ISignatureSimple>(dSigs);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/DeactivateSignature > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Sends a signing request and returns the resulting signatures. It refreshes the ping
        /// first, so a stale or missing key is renewed before the check below.
        /// </summary>
        public List<ISignatureSimple> DoSignature(IDoSignatureData doSignatureData)
        {
            _logger.Trace($"{nameof(DoSignature)}::{nameof(doSignatureData)}({doSignatureData.LogParam()})");
            // If this ping fails it throws, and the request is never attempted.
            TestConnection(false);

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    // TypeNameHandling.All writes $type names for the object and its nested
                    // objects, because the parameter is only an interface and its concrete type
                    // would otherwise be lost in the JSON. StringContent labels the body
                    // text/plain with UTF-8, not application/json.
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(doSignatureData,
                        new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.All
                        }));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/DoSignature", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string strResult = response.Content.ReadAsStringAsync().Result;
                        var dSigs = JsonConvert.DeserializeObject<List<Telsatra.AgiliProve.ALM.API.Models.Signature.SignatureSimple>>(strResult, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return new List<ISignatureSimple>(dSigs);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/DoSignature > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Asks whether userIdToCheck has a signature on the entity, filtered by the active flag
        /// and an ignored meaning. The criteria travel as a JSON body, and only puid goes in the
        /// query.
        /// </summary>
        public bool HasSignature(string entityType, string entityId, string userIdToCheck, bool active, string ignoreMeaning)
        {
            _logger.Trace($"{nameof(HasSignature)}::{nameof(entityType)}({entityType.LogParam()})  {nameof(entityId)}({entityId.LogParam()})  {nameof(userIdToCheck)}({userIdToCheck.LogParam()})  {nameof(active)}({active.LogParam()})  {nameof(ignoreMeaning)}({ignoreMeaning.LogParam()})");
            TestConnection(false);

            if (!string.IsNullOrEmpty(encodeString))
            {

                try
                {
                    // Serialized with default settings, so no $type metadata is added here.
                    Telsatra.AgiliProve.ALM.API.Models.Signature.HasSignatureData hasSigData = new Telsatra.AgiliProve.ALM.API.Models.Signature.HasSignatureData
                    {
                        EntityType = entityType,
                        EntityId = entityId,
                        SigningUser = userIdToCheck,
                        Active = active,
                        IgnoreMeaning = ignoreMeaning
                    };

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(hasSigData));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/HasSignature", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // The body must be a bare JSON true or false. Anything else makes
                        // System.Text.Json throw, and .Result wraps that in an AggregateException.
                        bool bResult = response.Content.ReadFromJsonAsync<bool>().Result;
                        return bResult;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/HasSignature > : {response.StatusCode}");
                    }

                }
                catch (WebException)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Asks the service to compare compareEntity with the stored signature hash of the entity.
        /// lastSigOnly, excludeMeanings and excludeFields narrow what is compared, and the result
        /// is the service's true or false.
        /// </summary>
        public bool VerifyEntitySigHashAgainstALM(string entityType, string entityId, bool lastSigOnly, string excludeMeanings, string excludeFields, ISignatureEntity compareEntity)
        {
            _logger.Trace($"{nameof(VerifyEntitySigHashAgainstALM)}::{nameof(entityType)}({entityType.LogParam()})  {nameof(entityId)}({entityId.LogParam()})  {nameof(lastSigOnly)}({lastSigOnly.LogParam()})  {nameof(excludeMeanings)}({excludeMeanings.LogParam()})  {nameof(excludeFields)}({excludeFields.LogParam()})  {nameof(compareEntity)}({compareEntity.LogParam()})");
            TestConnection(false);

            if (!string.IsNullOrEmpty(encodeString))
            {

                try
                {
                    Telsatra.AgiliProve.ALM.API.Models.Signature.VerifyEntitySigHashAgainstALMData wrapper = new Telsatra.AgiliProve.ALM.API.Models.Signature.VerifyEntitySigHashAgainstALMData();

                    wrapper.EntityType = entityType;
                    wrapper.EntityId = entityId;
                    wrapper.LastSigOnly = lastSigOnly;
                    wrapper.ExcludeFields = excludeFields;
                    wrapper.ExcludeMeanings = excludeMeanings;
                    // compareEntity is typed as an interface, so the serializer call below uses
                    // TypeNameHandling.All to keep its concrete type in the JSON.
                    wrapper.entity = compareEntity;

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(wrapper,
                    new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.All
                    }));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/VerifyEntitySigHashAgainstALM", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        bool bResult = response.Content.ReadFromJsonAsync<bool>().Result;
                        return bResult;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/VerifyEntitySigHashAgainstALM > : {response.StatusCode}");
                    }

                }
                catch (WebException)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// The userId parameter hides the session field, so this checks the given user rather than
        /// the session user. It sends the id twice: once in the query and once as a JSON string
        /// body. For example, "u1" becomes the quoted body "\"u1\"".
        /// </summary>
        public bool IsUserLocked(string userId)
        {
            _logger.Trace($"{nameof(IsUserLocked)}::{nameof(userId)}({userId.LogParam()})");
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {
                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("UserId", userId);
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(userId));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/IsUserLocked", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var isLocked = response.Content.ReadFromJsonAsync<bool>().Result;
                        return (isLocked);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/IsUserLocked > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Sends the user id only as the raw, unquoted body, with no query string, so the URL is
        /// just "AlmIntegration/LockUser". A null userId makes the StringContent constructor throw
        /// ArgumentNullException before any request.
        /// </summary>
        public bool LockUser(string userId)
        {
            _logger.Trace($"{nameof(LockUser)}::{nameof(userId)}({userId.LogParam()})");
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {
                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(userId);

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/LockUser", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var lockRes = response.Content.ReadFromJsonAsync<bool>().Result;
                        return (lockRes);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/LockUser > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Like IsUserLocked, the id goes in both the query and the body, but the body here is the
        /// raw id without JSON quotes.
        /// </summary>
        public bool IsUserAgiliProveAdmin(string userId)
        {
            _logger.Trace($"{nameof(IsUserAgiliProveAdmin)}::{nameof(userId)}({userId.LogParam()})");
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {
                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    dictParams.Add("UserId", userId);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(userId);

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/IsUserAgiliProveAdmin", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var isAdmin = response.Content.ReadFromJsonAsync<bool>().Result;
                        return (isAdmin);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/IsUserAgiliProveAdmin > : {response.StatusCode}");
                    }

                }
                catch (WebException)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// The signing user comes from the session field, not from a parameter, so the failed
        /// attempt is recorded against the user given to the constructor.
        /// </summary>
        public bool FailedSignatureAttempt(string entityType, string entityId)
        {
            _logger.Trace($"{nameof(FailedSignatureAttempt)}::{nameof(entityType)}({entityType.LogParam()})  {nameof(entityId)}({entityId.LogParam()})");
            if (!string.IsNullOrEmpty(encodeString))
            {

                try
                {
                    Telsatra.AgiliProve.ALM.API.Models.Signature.FailedSignatureAttemptData data = new Telsatra.AgiliProve.ALM.API.Models.Signature.FailedSignatureAttemptData();
                    data.EntityType = entityType;
                    data.EntityId = entityId;
                    data.SigningUser = userId;

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(data));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/FailedSignatureAttempt", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        bool bResult = response.Content.ReadFromJsonAsync<bool>().Result;
                        return bResult;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/FailedSignatureAttempt > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Fetches the available folder structure names for the session user. It refreshes the ping
        /// first. A JSON null body returns null rather than an empty list.
        /// </summary>
        public List<string> GetFolderStructureNames()
        {
            _logger.Trace($"{nameof(GetFolderStructureNames)}::");
            TestConnection(false);

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    dictParams.Add("UserId", userId);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/GetFolderStructureNames", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var names = response.Content.ReadFromJsonAsync<List<string>>().Result;
                        return (names);

                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/GetFolderStructureNames > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Fetches one folder structure by name. The reply is deserialized into the concrete
        /// FolderStructureJSON and returned through the IFolderStructure interface. It does not
        /// refresh the ping.
        /// </summary>
        public IFolderStructure GetFolderStructure(string name)
        {
            _logger.Trace($"{nameof(GetFolderStructure)}::{nameof(name)}({name.LogParam()})");

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    dictParams.Add("UserId", userId);
                    dictParams.Add("name", name);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/GetFolderStructure", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string strResult = response.Content.ReadAsStringAsync().Result;
                        var folderStructure = JsonConvert.DeserializeObject<FolderStructureJSON>(strResult, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return folderStructure;

                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/GetFolderStructure > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Lists the lifecycle items of an entity for the session user. The reply is read as
        /// concrete EntityLifecycleItem objects and returned as their interface.
        /// </summary>
        public List<IEntityLifecycleItem> GetSignatureLifecycleItems(string almEntityType, string entityId)
        {
            _logger.Trace($"{nameof(GetSignatureLifecycleItems)}::{nameof(almEntityType)}({almEntityType.LogParam()})  {nameof(entityId)}({entityId.LogParam()})");

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("PUID", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("AlmEntityType", almEntityType.ToString());
                    dictParams.Add("EntityId", entityId);


                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/GetSignatureLifecycleItems", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var sigItems = response.Content.ReadFromJsonAsync<List<Telsatra.AgiliProve.Core.API.Models.EntityLifecycleItem>>().Result;

                        // ToList<IEntityLifecycleItem> copies into an interface-typed list. A JSON
                        // null reply makes sigItems null, and this call then throws
                        // ArgumentNullException.
                        return sigItems.ToList<IEntityLifecycleItem>();

                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/GetSignatureLifecycleItems > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Posts the given parameters as one JSON object, e.g. {"a":"1"}, to the plural route
        /// AuditProjectParams. Domain and project from the constructor go in the query, and the
        /// boolean in the reply is returned.
        /// </summary>
        public bool AuditProjectParam(Dictionary<string, string> projectParams)
        {
            _logger.Trace($"{nameof(AuditProjectParam)}::{nameof(projectParams)}({projectParams.LogParam()})");

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("PUID", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("Domain", domainName);
                    dictParams.Add("Project", projectName);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(projectParams));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/AuditProjectParams", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        bool bResult = response.Content.ReadFromJsonAsync<bool>().Result;
                        return bResult;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/AuditProjectParams > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Same shape as AuditProjectParam: the script details go as a JSON object body, the
        /// session context goes in the query, and the reply must be a bare boolean.
        /// </summary>
        public bool AuditRunScript(Dictionary<string, string> scriptInfo)
        {
            _logger.Trace($"{nameof(AuditRunScript)}::{nameof(scriptInfo)}({scriptInfo.LogParam()})");

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("PUID", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("Domain", domainName);
                    dictParams.Add("Project", projectName);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(scriptInfo));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/AuditRunScript", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        bool bResult = response.Content.ReadFromJsonAsync<bool>().Result;
                        return (bResult);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/AuditRunScript > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Reads one named preference for the session user in the constructor's domain and project.
        /// It refreshes the ping first.
        /// </summary>
        public string GetUserPreference(string paramName)
        {
            _logger.Trace($"{nameof(GetUserPreference)}::{nameof(paramName)}({paramName.LogParam()})");
            TestConnection(false);
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("Domain", domainName);
                    dictParams.Add("Project", projectName);
                    dictParams.Add("paramName", paramName);

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent("");

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/GetUserPreference", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string strResult = response.Content.ReadAsStringAsync().Result;
                        // The body must be a JSON string. A reply of "\"abc\"" returns abc, and a
                        // reply of null returns null.
                        var retValue = JsonConvert.DeserializeObject<string>(strResult, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return (retValue);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/GetUserPreference > : {response.StatusCode}");
                    }

                }
                catch (WebException)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Stores a preference. The name goes in the query and the value as the raw body. A null
        /// paramValue makes StringContent throw ArgumentNullException before sending, and the reply
        /// body is never read.
        /// </summary>
        public void SetUserPreference(string paramName, string paramValue)
        {
            _logger.Trace($"{nameof(SetUserPreference)}::{nameof(paramName)}({paramName.LogParam()})  {nameof(paramValue)}({paramValue.LogParam()})");
            TestConnection(false);
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();
                    dictParams.Add("puid", puid);

                    dictParams.Add("UserId", userId);
                    dictParams.Add("Domain", domainName);
                    dictParams.Add("Project", projectName);
                    dictParams.Add("paramName", paramName);

                    // The value is sent as plain text, not JSON-encoded, unlike the body read back
                    // by GetUserPreference.
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(paramValue);

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/SetUserPreference", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/SetUserPreference > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Posts the execution description as JSON with no query string and returns the boolean
        /// reply. It refreshes the ping first.
        /// </summary>
        public bool RunAPProc(Telsatra.AgiliProve.Core.API.Interfaces.DAL.IProcExecution procExecution)
        {
            _logger.Trace($"{nameof(RunAPProc)}::{nameof(procExecution)}({procExecution.LogParam()})");
            TestConnection(false);

            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(procExecution));

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/RunAPProc", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                        string result = response.Content.ReadAsStringAsync().Result;

                        // Json.NET parses the bare true or false. A body that is not a boolean
                        // throws here.
                        bool bResult = JsonConvert.DeserializeObject<bool>(result, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return (bResult);
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/RunAPProc > : {response.StatusCode}");
                    }

                }
                catch (WebException)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Queues one email item. The recipient and cc lists are passed to the query exactly as the
        /// caller formats them, URL-encoded by GetUrl, and the item goes as the JSON body. The
        /// reply is not read.
        /// </summary>
        public void QueueEmail(string userIds, string ccUsers, Telsatra.AgiliProve.ALM.API.Models.EmailQueueItem emailQueueItem)
        {
            _logger.Trace($"{nameof(QueueEmail)}::{nameof(userIds)}({userIds.LogParam()})  {nameof(ccUsers)}({ccUsers.LogParam()})  {nameof(emailQueueItem)}({emailQueueItem.LogParam()})");
            TestConnection(false);
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    dictParams.Add("userIds", userIds);
                    dictParams.Add("ccUserIds", ccUsers);

                    var jsonString = JsonConvert.SerializeObject(emailQueueItem);
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(jsonString);

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/QueueEmail", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/QueueEmail > : {response.StatusCode}");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Requests a login license by posting licInfo as JSON, and returns the license from the
        /// reply deserialized without type metadata.
        /// </summary>
        public Telsatra.AgiliProve.ALM.API.Models.License.AgiliProveLogonLicense GetLoginLicense(Telsatra.AgiliProve.ALM.API.Models.License.AgiliProveLogonLicense licInfo)
        {
            _logger.Trace($"{nameof(GetLoginLicense)}::{nameof(licInfo)}({licInfo.LogParam()})");
            TestConnection(false);
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    var jsonString = JsonConvert.SerializeObject(licInfo);
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(jsonString);

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/GetLoginLicense", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var strLic = response.Content.ReadAsStringAsync().Result;
                        var lic = JsonConvert.DeserializeObject<Telsatra.AgiliProve.ALM.API.Models.License.AgiliProveLogonLicense>(strLic, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.None
                        });

                        return lic;
                    }
                    else
                    {
                        // On failure, a non-blank response body becomes the exception message
                        // itself. Only an empty or whitespace body falls back to the fixed text
                        // below.
                        var strErr = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrWhiteSpace(strErr))
                        {
                            throw new ArgumentException(strErr);
                        }

                        throw new ArgumentException($"Couldn't get an AgiliProve User License");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        /// <summary>
        /// Posts licInfo back to the service. Only the status code is checked, and any reply body
        /// is ignored.
        /// </summary>
        public void ReturnLoginLicense(Telsatra.AgiliProve.ALM.API.Models.License.AgiliProveLogonLicense licInfo)
        {
            _logger.Trace($"{nameof(ReturnLoginLicense)}::{nameof(licInfo)}({licInfo.LogParam()})");
            TestConnection(false);
            if (!string.IsNullOrEmpty(encodeString))
            {
                try
                {

                    Dictionary<string, string> dictParams = new Dictionary<string, string>();

                    var jsonString = JsonConvert.SerializeObject(licInfo);
                    System.Net.Http.StringContent stringContent = new System.Net.Http.StringContent(jsonString);

                    var response = _httpClient.PostAsync($"{GetUrl("AlmIntegration/ReturnLoginLicense", dictParams)}",
                                                    stringContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        throw new ArgumentException($"Error in Rest Call < AlmIntegration/ReturnLoginLicense > : {response.StatusCode}");
                    }

                }
                catch (WebException)
                {
                    throw;
                }
            }
            else
            {
                throw new Exception($"AlmIntegrationToAgiliProve not setup properly");
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the value of the TDIntegration header. TestConnection calls it only right after
        /// assigning encodeString, so the null check guards calls made out of that order.
        /// </summary>
        private string GetKey()
        {
             _logger.Trace($"{nameof(GetKey)}::");

            // Only null is rejected here; the decoded string is passed on as it is.
            if (encodeString == null)
            {
                var e = new ArgumentNullException("Encode String wasn't set");
                _logger.Error("GetKey : Encode String wasn't set", e);
                throw e;
            }

            // Joins six parts with "~" in a fixed order: the decoded string, user, domain,
            // project, login session id and project session id. For example, the parts K, u1, D,
            // P, L and S give "K~u1~D~P~L~S", which is then encoded with the decoded string as the
            // key.
            var encodedKey = (encodeString + "~" + this.userId + "~" + this.domainName + "~" + this.projectName + "~" + this.loginSessionId + "~" + this.projectSessionId).SimpleEncode(encodeString);
            // Appends the length of the encoded text after a "|". An encoded text of 12
            // characters, for instance, gives "<encoded>|12".
            return string.Format("{0}|{1}", encodedKey, encodedKey.Length);

        }

        /// <summary>
        /// Builds a relative URL from a route and query values. For example,
        /// "AlmIntegration/GetFolderStructure" with UserId "u 1" and name "a&amp;b" gives
        /// "AlmIntegration/GetFolderStructure?UserId=u+1&amp;name=a%26b".
        /// </summary>
        private string GetUrl(string action, Dictionary<string, string> dictParams)
        {
            _logger.Trace($"{nameof(GetUrl)}::{nameof(action)}({action.LogParam()})  {nameof(dictParams)}({dictParams.LogParam()})");

            StringBuilder urlToReturn = new StringBuilder();

            urlToReturn.Append(action);
            // A null or empty dictionary returns the route alone, with no "?".
            if (dictParams != null)
            {
                string tmp = "?";
                foreach (string key in dictParams.Keys)
                {
                    // The first pair is prefixed with "?" and every later pair with "&".
                    // HttpUtility.UrlEncode returns null for a null value, which concatenates as
                    // empty, so a null value yields "key=".
                    urlToReturn.Append(tmp + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(dictParams[key]));
                    tmp = "&";
                }
            }

            return urlToReturn.ToString();
        }
        #endregion

        /// <summary>
        /// Static field initializers run before the first instance constructor, so the logger is
        /// ready for the trace call there. Its name is the full name of this class, taken from the
        /// method that runs the initializer.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
