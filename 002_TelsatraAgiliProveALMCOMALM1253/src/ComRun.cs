/*
 * Exposes run and run-step events to COM: each public method writes one trace line, then forwards
 * a literal event name and its arguments as an object array to the inherited ExecuteMethod. The
 * run field object comes first and the run-step field object second in every call except
 * EnterModule, ExitModule and GenericCall. Bool methods unbox ExecuteMethod's result and void ones
 * drop it. The class keeps no state of its own apart from the static logger.
 */
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    [AnalyzeLogging]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class ComRun : ComBaseEntity
    {            
        public void Run_MoveTo(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            // The dynamic objects are logged as fixed text only, so tracing never touches the COM
            // objects and the concatenation needs no runtime binding.
            _logger.Trace("Run_MoveTo::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            // The name passed on is a literal, so renaming this C# method leaves the dispatched
            // name as it was.
            ExecuteMethod("Run_MoveTo", new object[] { Run_Fields, RunStep_Fields });
            return;
        }
        
        public bool Run_FieldCanChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName, dynamic newValue)
        {            
            _logger.Trace("Run_FieldCanChange::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")" + "  newValue(" + "newValue-dynamic" + ")");
            // Unboxing to bool throws NullReferenceException on a null result and
            // InvalidCastException on a value of another type; no fallback value is supplied.
            return (bool)ExecuteMethod("Run_FieldCanChange", new object[] { Run_Fields, RunStep_Fields, fieldName, newValue });
        }
        
        public void Run_FieldChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName)
        {            
            _logger.Trace("Run_FieldChange::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")");
            // fieldName is forwarded as given; LogParam output is used only in the trace line.
            ExecuteMethod("Run_FieldChange", new object[] { Run_Fields, RunStep_Fields, fieldName });
            return;
        }
        
        public void Run_New(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("Run_New::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            ExecuteMethod("Run_New", new object[] { Run_Fields, RunStep_Fields });
            return;
        }
        
        public bool Run_CanPost(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("Run_CanPost::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            // A false answer has to come back from ExecuteMethod as a boxed false; a missing
            // answer throws instead.
            return (bool)ExecuteMethod("Run_CanPost", new object[] { Run_Fields, RunStep_Fields });
        }
        
        public bool Run_CanDelete(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("Run_CanDelete::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            // The delete check relies entirely on ExecuteMethod's answer; this class adds no
            // condition of its own.
            return (bool)ExecuteMethod("Run_CanDelete", new object[] { Run_Fields, RunStep_Fields });
        }
        
        public void Run_AfterPost(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("Run_AfterPost::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            ExecuteMethod("Run_AfterPost", new object[] { Run_Fields, RunStep_Fields });
            return;
        }
        
        public void RunStep_MoveTo(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            // RunStep methods receive the same two objects as the Run methods, with run fields
            // still first.
            _logger.Trace("RunStep_MoveTo::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            ExecuteMethod("RunStep_MoveTo", new object[] { Run_Fields, RunStep_Fields });
            return;
        }
        
        public bool RunStep_FieldCanChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName, dynamic newValue)
        {            
            _logger.Trace("RunStep_FieldCanChange::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")" + "  newValue(" + "newValue-dynamic" + ")");
            // newValue goes into the array as object and is never written to the log.
            return (bool)ExecuteMethod("RunStep_FieldCanChange", new object[] { Run_Fields, RunStep_Fields, fieldName, newValue });
        }
        
        public void RunStep_FieldChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName)
        {            
            _logger.Trace("RunStep_FieldChange::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")");
            ExecuteMethod("RunStep_FieldChange", new object[] { Run_Fields, RunStep_Fields, fieldName });
            return;
        }
        
        public void RunStep_New(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("RunStep_New::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            ExecuteMethod("RunStep_New", new object[] { Run_Fields, RunStep_Fields });
            return;
        }
        
        public bool RunStep_CanPost(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("RunStep_CanPost::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("RunStep_CanPost", new object[] { Run_Fields, RunStep_Fields });
        }
        
        public bool RunStep_CanDelete(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("RunStep_CanDelete::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("RunStep_CanDelete", new object[] { Run_Fields, RunStep_Fields });
        }
        
        public void RunStep_AfterPost(dynamic Run_Fields, dynamic RunStep_Fields)
        {            
            _logger.Trace("RunStep_AfterPost::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")");
            // The trace is written before forwarding, so the log shows the call even if
            // ExecuteMethod throws.
            ExecuteMethod("RunStep_AfterPost", new object[] { Run_Fields, RunStep_Fields });
            return;
        }
        
        public void EnterModule()
        {            
            _logger.Trace("EnterModule::");
            // Passes a zero-length array, never null, when there are no arguments.
            ExecuteMethod("EnterModule", new object[] {  });
            return;
        }
        
        public void ExitModule()
        {            
            _logger.Trace("ExitModule::");
            ExecuteMethod("ExitModule", new object[] {  });
            return;
        }
        
        public void DialogBox(dynamic Run_Fields, dynamic RunStep_Fields, string name, bool isOpen)
        {            
            _logger.Trace("DialogBox::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")" + "  name(" + name.LogParam() + ")" + "  isOpen(" + isOpen.LogParam() + ")");
            // isOpen is boxed as a bool in the fourth slot, after the two field objects and the
            // name.
            ExecuteMethod("DialogBox", new object[] { Run_Fields, RunStep_Fields, name, isOpen });
            return;
        }
        
        public bool Run_ActionCanExecute(dynamic Run_Fields, dynamic RunStep_Fields, dynamic ActiveTreeSelection, string actionName)
        {            
            _logger.Trace("Run_ActionCanExecute::Run_Fields(" + "Run_Fields-dynamic" + ")" + "  RunStep_Fields(" + "RunStep_Fields-dynamic" + ")" + "  ActiveTreeSelection(" + "ActiveTreeSelection-dynamic" + ")" + "  actionName(" + actionName.LogParam() + ")");
            // The selection object is placed third, after both field objects and ahead of
            // actionName.
            return (bool)ExecuteMethod("Run_ActionCanExecute", new object[] { Run_Fields, RunStep_Fields, ActiveTreeSelection, actionName });
        }
        
        public bool GenericCall(string callName, dynamic parameters)
        {            
            _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")" + "  parameters(" + "parameters-dynamic" + ")");
            // Forwards just the call name and the parameters object, with no field objects, and
            // unboxes the result as bool.
            return (bool)ExecuteMethod("GenericCall", new object[] { callName, parameters });
        }

        /// <summary>
        /// In a static initializer, GetCurrentMethod returns the type initializer, so
        /// DeclaringType.FullName gives Telsatra.AgiliProve.ALM.COM.ALM_12_53.ComRun as the logger
        /// name.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
