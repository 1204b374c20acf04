using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;

using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.COM.Properties;



namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    /// <summary>
    /// The main entry point for the Agiliprove COM named object in ALM. You can create an instance of the AgiliProve object with a call like the following: 
    /// VBScript:
    /// Const apComponentName = "Telsatra.AgiliProve.ALM.COM.ALM_12_xx.ComAlmContext"  
    /// Dim agiliProveCOM : Set agiliProveCOM = CreateObject(apComponentName)
    /// </summary>
    [ComVisible(true)]
    [AnalyzeLogging]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ComAlmContext : ComBaseEntity
    {
        #region -- Fields

        ComReq                      comReq                      = null;
        ComBusComp                  comBusComp                  = null;
        ComResource                 comResource                 = null;
        ComTestPlan                 comTestPlan                 = null;
        ComTestSet                  comTestSet                  = null;
        ComRun                      comRun                      = null;
        ComDefect                   comDefect                   = null;

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static string loggingConfigFile = "";

        #endregion

        #region -- Constructors

        public
        ComAlmContext()
        {
            _logger.Trace("<constructor>ComAlmContext::");
            //
            // launch the log4net configure and watcher.
            //

            string logDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The folder is that of this assembly's location, so the
            // config must sit next to the DLL, for example C:\Tools\ALM.COM.dll gives
            // C:\Tools\log4net.config.
            loggingConfigFile = Path.Combine(logDir, "log4net.config");
            // The config file is watched, so edits to log4net.config beside the component take
            // effect without reloading it. Every construction reconfigures logging and overwrites
            // the static path shared by all instances.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(loggingConfigFile));

            // print the current log file that is in use.
            _logger.Fatal("Not Fatal: COM Component and log4net.config is located here: " + logDir);
            // Holding Shift, Ctrl and Alt together while the object is created pops up the path of
            // the first file appender on the root logger, or an empty text when none is
            // configured. Without those keys the constructor shows nothing.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control && (Control.ModifierKeys & Keys.Alt) == Keys.Alt)
            {
                var fileAppender = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault();
                string logfile = (fileAppender != null ? fileAppender.File : string.Empty);
                MessageBox.Show(logfile, "Logging File", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        
        #endregion

        #region -- Methods

        /// <summary>
        /// Resolves a dependency from the folder of this component.
        /// </summary>
        private static Assembly LoadFromSameFolder(Object sender, ResolveEventArgs args)
        {
            // This handler is meant for an AppDomain AssemblyResolve event and runs only when a
            // dependency cannot be found in the default load context.
            _logger.Trace("LoadFromSameFolder::sender(" + sender.LogParam() + ")  args(" + args.LogParam() + ")");
            //
            // Note: This application domain shared event will get triggered only if
            //       one or more of this component's dependencies can't be found
            //       in the default load context.
            //

            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Only the simple name of the requested assembly is used, so version, culture and key
            // in the request are ignored and whatever DLL of that name sits beside this component
            // is loaded.
            string assemblyPath = Path.Combine(folderPath, new AssemblyName(args.Name).Name + ".dll");
            // Returning null lets the runtime continue its normal failure path for the unresolved
            // reference.
            if (!File.Exists(assemblyPath)) return null;

            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            return assembly;
        }

        /// <summary>
        /// Initializes the AgiliProve Engine with the context of the call and the workflow to use. 
        /// </summary>
        /// <param name="otaTDConn">ALM connection to run against</param>
        /// <param name="workflowScriptsVersion">Version of the workflow scripts to run</param>
        public bool Initialize(TDConnection otaTDConn, string workflowScriptsVersion)
        {
            _logger.Trace("Initialize::otaTDConn(" + otaTDConn.LogParam() + ")  workflowScriptsVersion(" + workflowScriptsVersion.LogParam() + ")");
            try
            {
                // Retrieve engine using the extractor
                EngineExtractor extractor   = new EngineExtractor();
                // The extractor decides which engine assembly is loaded for this connection; the
                // created instance becomes the target of every ExecuteMethod call on this object.
                EntImpl                     = extractor.CreateEngineInstance(otaTDConn);
                // A null engine is reported by dialog and false instead of an exception, so
                // scripts must check the return value.
                if (EntImpl == null)
                {
                    MessageBox.Show("System couldn't initialize the engine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else EntImplType            = EntImpl.GetType();

                string plugInPath           = extractor.PlugInPath;

                // The engine's own Initialize receives the connection, the workflow version, the
                // plug-in folder the extractor resolved, and a fixed false as fourth argument. The
                // result is cast to bool, so the engine method must return a boolean.
                bool ret                    = (bool)ExecuteMethod("Initialize", new object[] { otaTDConn, workflowScriptsVersion, plugInPath, false });
                // Sub-engine wrappers are only built after a successful engine Initialize. After a
                // false result or an exception every Get...Engine accessor keeps returning null,
                // or the wrapper from an earlier successful call.
                if(ret)
                {
                  
                    // Wrap the requirements engine
                    comReq                  = new ComReq();
                    comReq.EntImpl          = ExecuteMethod("GetReqEngine", null);
                    // Each sub-engine getter must return a non-null object, otherwise GetType
                    // throws here and the catch below reports it as a failed Initialize with the
                    // wrappers built so far left in place.
                    comReq.EntImplType      = comReq.EntImpl.GetType();

                    // Wrap the business components engine
                    comBusComp              = new ComBusComp();
                    comBusComp.EntImpl      = ExecuteMethod("GetBusCompEngine", null);
                    comBusComp.EntImplType  = comBusComp.EntImpl.GetType();

                    // Wrap the resources engine
                    comResource             = new ComResource();
                    comResource.EntImpl       = ExecuteMethod("GetResourceEngine", null);
                    comResource.EntImplType   = comResource.EntImpl.GetType();

                    // Wrap the test plan engine
                    comTestPlan             = new ComTestPlan();
                    comTestPlan.EntImpl     = ExecuteMethod("GetTestPlanEngine", null);
                    comTestPlan.EntImplType = comTestPlan.EntImpl.GetType();

                    // Wrap the test set engine
                    comTestSet              = new ComTestSet();
                    comTestSet.EntImpl      = ExecuteMethod("GetTestSetEngine", null);
                    comTestSet.EntImplType  = comTestSet.EntImpl.GetType();

                    // Wrap the run engine
                    comRun                  = new ComRun();
                    comRun.EntImpl          = ExecuteMethod("GetRunEngine", null);
                    comRun.EntImplType      = comRun.EntImpl.GetType();

                    // Wrap the defect engine
                    comDefect               = new ComDefect();
                    comDefect.EntImpl       = ExecuteMethod("GetDefectEngine", null);
                    comDefect.EntImplType   = comDefect.EntImpl.GetType();
            
                }
                return ret;
            }
            catch (Exception e)
            {
                // Any failure, including reflection errors from the engine, is turned into a modal
                // dialog and false, which blocks an unattended script until someone dismisses it.
                MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Call only after a successful Initialize; before that EntImplType is null and the call
        /// fails.
        /// </summary>
        public bool CanLogin()
        {
            _logger.Trace("CanLogin::");
            return (bool)ExecuteMethod("CanLogin", null); ;
        }

        public bool CanLogout()
        {
            _logger.Trace("CanLogout::");
            return (bool)ExecuteMethod("CanLogout", null); ;
        }

        // Generic call - primarily for backwards compatible
        public bool GenericCall(string callName, dynamic parameters)
        {
            _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")  parameters(parameters-dynamic)");
            // The dynamic argument is passed through untouched and the engine's GenericCall must
            // return a boolean for the cast to succeed.
            return (bool)ExecuteMethod("GenericCall", new object[] { callName, parameters }); ;
        }

        /// <summary>
        /// Gets the wrapping of the requirements engine.
        /// </summary>
        public ComReq GetReqEngine()
        {
            _logger.Trace("GetReqEngine::");
            return comReq;
        }

        /// <summary>
        /// Gets the wrapping of the business components engine.
        /// </summary>
        public ComBusComp GetBusCompEngine()
        {
            _logger.Trace("GetBusCompEngine::");
            return comBusComp;
        }

        /// <summary>
        /// Gets the wrapping of the resources engine.
        /// </summary>
        public ComResource GetResourceEngine()
        {
            _logger.Trace("GetResourceEngine::");
            return comResource;
        }

        /// <summary>
        /// Gets the wrapping of the test plan engine.
        /// </summary>
        public ComTestPlan GetTestPlanEngine()
        {
            _logger.Trace("GetTestPlanEngine::");
            return comTestPlan;
        }

        /// <summary>
        /// Gets the wrapping of the test set engine.
        /// </summary>
        public ComTestSet GetTestSetEngine()
        {
            _logger.Trace("GetTestSetEngine::");
            return comTestSet;
        }

        /// <summary>
        /// Gets the wrapping of the run engine.
        /// </summary>
        public ComRun GetRunEngine()
        {
            _logger.Trace("GetRunEngine::");
            return comRun;
        }

        /// <summary>
        /// Gets the wrapping of the defect engine.
        /// </summary>
        public ComDefect GetDefectEngine()
        {
            _logger.Trace("GetDefectEngine::");
            return comDefect;
        }


        #region -- Variables

        /// <summary>
        /// Returns the value of the variable from current SystemVar, GlobalVar, TransactionVar, or LocalVar element collections
        /// </summary>
        /// <param name="varName">Variable name whose value to retrieve from varaible collections</param>
        public string GetVarValue(string varName)
        {
            _logger.Trace("GetVarValue::varName(" + varName.LogParam() + ")");
            // ToString is called on the engine result, so a null value from the engine throws
            // instead of returning an empty string.
            return ExecuteMethod("GetVariable", new object[] { varName }).ToString();
        }

        /// <summary>
        /// Returns the value of the variable from the current runtime GlobalVar element collection
        /// </summary>
        /// <param name="varName">Variable name whose value to retrieve from the "GlobalVar" variable collection</param>
        public string GetGlobalVarValue(string varName)
        {
            _logger.Trace("GetGlobalVarValue::varName(" + varName.LogParam() + ")");
            return ExecuteMethod("GetGlobalVariable", new object[] { varName }).ToString();
        }

        /// <summary>
        /// Returns the value of the variable from the current runtime TransactionVar element collection
        /// </summary>
        /// <param name="varName">Variable name whose value to retrieve from the "TransactionVar" variable collection</param>
        public string GetTransactionVarValue(string varName)
        {
            _logger.Trace("GetTransactionVarValue::varName(" + varName.LogParam() + ")");
            return ExecuteMethod("GetTransactionVariable", new object[] { varName }).ToString();
        }

        /// <summary>
        /// Returns the value of the variable from the current runtime LocalVar element collection
        /// </summary>
        /// <param name="varName">Variable name whose value to retrieve from the "LocalVar" variable collection</param>
        public string GetLocalVarValue(string varName)
        {
            _logger.Trace("GetLocalVarValue::varName(" + varName.LogParam() + ")");
            return ExecuteMethod("GetLocalVariable", new object[] { varName }).ToString();
        }

        /// <summary>
        /// Sets the value of a GlobalVar element
        /// </summary>
        /// <param name="varName">Name of the variable whose value to set in the global variable collection</param>
        public void SetGlobalVarValue(string varName, string varValue)
        {
            _logger.Trace("SetGlobalVarValue::varName(" + varName.LogParam() + ")  varValue(" + varValue.LogParam() + ")");
            // Any value returned by the engine setter is discarded.
            ExecuteMethod("SetGlobalVariable", new object[] { varName, varValue });
        }

        /// <summary>
        /// Sets the value of a TransactionVar element
        /// </summary>
        /// <param name="varName">Name of the variable whose value to set in the current transaction variable collection</param>
        public void SetTransactionVarValue(string varName, string varValue)
        {
            _logger.Trace("SetTransactionVarValue::varName(" + varName.LogParam() + ")  varValue(" + varValue.LogParam() + ")");
            ExecuteMethod("SetTransactionVariable", new object[] { varName, varValue });
        }

        /// <summary>
        /// Sets the value of a LocalVar element
        /// </summary>
        /// <param name="varName">Name of the variable whose value to set in the current local variable collection</param>
        public void SetLocalVarValue(string varName, string varValue)
        {
            _logger.Trace("SetLocalVarValue::varName(" + varName.LogParam() + ")  varValue(" + varValue.LogParam() + ")");
            ExecuteMethod("SetLocalVariable", new object[] { varName, varValue });
        }
        #endregion
        #endregion
    }
}
