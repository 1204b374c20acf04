/*
 * Creates ISapiHelper instances backed by COM or REST, and connects them before returning when
 * asked to. The type can be passed in directly, or read once from the ALM.SapiImpl app setting and
 * cached in a static field that all later parameterless calls share.
 */
using System;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Rest;
using System.Diagnostics;
using System.Reflection;

using log4net;

namespace Telsatra.AgiliProve.ALM.Data
{

  [AnalyzeLogging]
  public class SapiHelperFactory
  {
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

    /// <summary>
    /// NotSet means the app setting has not been read yet, and nothing resets the field once it is
    /// resolved.
    /// </summary>
    private static SapiImplType _implType = SapiImplType.NotSet;
    public static ISapiHelper GetSapi(SapiImplType implType, bool init)
    {
      _logger.Trace("GetSapi::implType(" + implType.LogParam() + ")  init(" + init.LogParam() + ")");

      ISapiHelper tmpSapiHelper;
      switch (implType)
      {
        case SapiImplType.COM:
          tmpSapiHelper = new SapiHelperCOM();
          break;
        case SapiImplType.REST:
          tmpSapiHelper = new SapiHelperRest();
          break;
        default:
          throw new ArgumentException("Invalid Impl Type", "implType");
      }
      // With init false, the helper is returned without being connected.
      if (init)
        tmpSapiHelper.Connect();
      return tmpSapiHelper;
    }

    public static ISapiHelper GetSapi(bool init)
    {
      _logger.Trace("GetSapi::init(" + init.LogParam() + ")");

      if (_implType == SapiImplType.NotSet)
      {
        string impBase = System.Configuration.ConfigurationManager.AppSettings.Get("ALM.SapiImpl");

        // ToUpper makes the match case-insensitive, so "rest" also selects REST. A missing setting
        // gives null, which falls to the default case and throws.
        switch (impBase?.ToUpper())
        {
          case "COM":
            _implType = SapiImplType.COM;
            break;

          case "REST":
            _implType = SapiImplType.REST;
            break;

          default:
            _logger.Fatal("SAPI not implemented for <" + impBase + ">, check App.config - ALM.SapiImpl");
            throw new NotImplementedException("SAPI not implemented for <" + impBase + ">");
        }
      }

      return GetSapi(_implType, init);
    }
  }

}
