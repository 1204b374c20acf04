/*
 * Exposes requirement events to COM: each public method writes one trace line, then forwards a
 * literal event name and its arguments, packed into an object array, to the inherited
 * ExecuteMethod. Methods typed bool unbox whatever ExecuteMethod returns, and void methods ignore
 * it. The requirement field object comes first in every call except EnterModule, ExitModule and
 * GenericCall. Apart from the static logger the class keeps no state, so calls can arrive in any
 * order.
 */
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    [AnalyzeLogging]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class ComReq : ComBaseEntity
    {            
        public void Req_MoveTo(dynamic Req_Fields)
        {            
            // Dynamic arguments appear in the log only as fixed placeholder text, so the
            // concatenation stays statically bound and never calls into the COM object.
            _logger.Trace("Req_MoveTo::Req_Fields(" + "Req_Fields-dynamic" + ")");
            // The name passed on is a literal, so renaming this C# method leaves the dispatched
            // name unchanged.
            ExecuteMethod("Req_MoveTo", new object[] { Req_Fields });
            return;
        }
        
        public bool Req_FieldCanChange(dynamic Req_Fields, string fieldName, dynamic newValue)
        {            
            _logger.Trace("Req_FieldCanChange::Req_Fields(" + "Req_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")" + "  newValue(" + "newValue-dynamic" + ")");
            // The unboxing cast throws NullReferenceException if ExecuteMethod returns null and
            // InvalidCastException for any non-bool result, so there is no default answer.
            return (bool)ExecuteMethod("Req_FieldCanChange", new object[] { Req_Fields, fieldName, newValue });
        }
        
        public void Req_FieldChange(dynamic Req_Fields, string fieldName)
        {            
            _logger.Trace("Req_FieldChange::Req_Fields(" + "Req_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")");
            ExecuteMethod("Req_FieldChange", new object[] { Req_Fields, fieldName });
            return;
        }
        
        public void Req_New(dynamic Req_Fields)
        {            
            _logger.Trace("Req_New::Req_Fields(" + "Req_Fields-dynamic" + ")");
            ExecuteMethod("Req_New", new object[] { Req_Fields });
            return;
        }
        
        public bool Req_CanPost(dynamic Req_Fields)
        {            
            _logger.Trace("Req_CanPost::Req_Fields(" + "Req_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("Req_CanPost", new object[] { Req_Fields });
        }
        
        public void Req_AfterPost(dynamic Req_Fields)
        {            
            _logger.Trace("Req_AfterPost::Req_Fields(" + "Req_Fields-dynamic" + ")");
            ExecuteMethod("Req_AfterPost", new object[] { Req_Fields });
            return;
        }
        
        public bool Req_CanAddReqTraces(dynamic Req_Fields, string reqId, string traceReqIds, string direction)
        {            
            // reqId, traceReqIds and direction go through LogParam only for the trace text; they
            // reach ExecuteMethod unchanged, in declared order.
            _logger.Trace("Req_CanAddReqTraces::Req_Fields(" + "Req_Fields-dynamic" + ")" + "  reqId(" + reqId.LogParam() + ")" + "  traceReqIds(" + traceReqIds.LogParam() + ")" + "  direction(" + direction.LogParam() + ")");
            return (bool)ExecuteMethod("Req_CanAddReqTraces", new object[] { Req_Fields, reqId, traceReqIds, direction });
        }
        
        public bool Req_CanDeleteReqTraces(dynamic Req_Fields, string reqId, string traceReqIds, string direction)
        {            
            _logger.Trace("Req_CanDeleteReqTraces::Req_Fields(" + "Req_Fields-dynamic" + ")" + "  reqId(" + reqId.LogParam() + ")" + "  traceReqIds(" + traceReqIds.LogParam() + ")" + "  direction(" + direction.LogParam() + ")");
            return (bool)ExecuteMethod("Req_CanDeleteReqTraces", new object[] { Req_Fields, reqId, traceReqIds, direction });
        }
        
        public void EnterModule()
        {            
            _logger.Trace("EnterModule::");
            // A zero-length array, not null, is passed when there are no arguments.
            ExecuteMethod("EnterModule", new object[] {  });
            return;
        }
        
        public void ExitModule()
        {            
            _logger.Trace("ExitModule::");
            ExecuteMethod("ExitModule", new object[] {  });
            return;
        }
        
        public void DialogBox(dynamic Req_Fields, string name, bool isOpen)
        {            
            _logger.Trace("DialogBox::Req_Fields(" + "Req_Fields-dynamic" + ")" + "  name(" + name.LogParam() + ")" + "  isOpen(" + isOpen.LogParam() + ")");
            ExecuteMethod("DialogBox", new object[] { Req_Fields, name, isOpen });
            return;
        }
        
        public bool GenericCall(string callName, dynamic parameters)
        {            
            _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")" + "  parameters(" + "parameters-dynamic" + ")");
            // Forwards only the call name and the parameters object as a two-element array, with
            // no requirement fields, and unboxes the answer as bool.
            return (bool)ExecuteMethod("GenericCall", new object[] { callName, parameters });
        }
        
        public bool Req_ActionCanExecute(dynamic Req_Fields, dynamic ActiveTreeSelection, string actionName)
        {            
            _logger.Trace("Req_ActionCanExecute::Req_Fields(" + "Req_Fields-dynamic" + ")" + "  ActiveTreeSelection(" + "ActiveTreeSelection-dynamic" + ")" + "  actionName(" + actionName.LogParam() + ")");
            return (bool)ExecuteMethod("Req_ActionCanExecute", new object[] { Req_Fields, ActiveTreeSelection, actionName });
        }
        
        public bool Req_CanDelete(dynamic Req_Fields)
        {            
            _logger.Trace("Req_CanDelete::Req_Fields(" + "Req_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("Req_CanDelete", new object[] { Req_Fields });
        }

        /// <summary>
        /// In a static field initializer, GetCurrentMethod returns the type initializer, whose
        /// DeclaringType is this class, so the logger is named
        /// Telsatra.AgiliProve.ALM.COM.ALM_12_53.ComReq.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
