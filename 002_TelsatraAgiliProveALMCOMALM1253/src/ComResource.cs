/*
 * Exposes resource and resource-folder events to COM: every public method writes one trace line,
 * then hands a literal event name plus its arguments, as an object array, to the inherited
 * ExecuteMethod. The folder and resource field objects, folder first, are passed to every call
 * except EnterModule, ExitModule and GenericCall, whichever of the two the event names. Methods
 * returning bool unbox the value ExecuteMethod gives back; void methods ignore it. Apart from the
 * static logger the class holds no state, so calls can arrive in any order.
 */
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    [AnalyzeLogging]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class ComResource : ComBaseEntity
    {            
        public void Resource_MoveTo(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            // Only placeholder text is logged for the two dynamic objects, which keeps the string
            // building statically bound and avoids any call on the COM objects themselves.
            _logger.Trace("Resource_MoveTo::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            // The array is built in parameter order, folder fields first; keep that order if
            // parameters are added, since nothing else labels the values.
            ExecuteMethod("Resource_MoveTo", new object[] { ResourceFolder_Fields, Resource_Fields });
            return;
        }
        
        public bool Resource_FieldCanChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName, dynamic newValue)
        {            
            _logger.Trace("Resource_FieldCanChange::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")" + "  newValue(" + "newValue-dynamic" + ")");
            // The cast unboxes the result: a null return raises NullReferenceException and any
            // non-bool value raises InvalidCastException, so a check cannot silently default to
            // true or false.
            return (bool)ExecuteMethod("Resource_FieldCanChange", new object[] { ResourceFolder_Fields, Resource_Fields, fieldName, newValue });
        }
        
        public void Resource_FieldChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName)
        {            
            _logger.Trace("Resource_FieldChange::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")");
            // The trace line is written before the forward, so it appears even when ExecuteMethod
            // throws.
            ExecuteMethod("Resource_FieldChange", new object[] { ResourceFolder_Fields, Resource_Fields, fieldName });
            return;
        }
        
        public void Resource_New(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("Resource_New::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            ExecuteMethod("Resource_New", new object[] { ResourceFolder_Fields, Resource_Fields });
            return;
        }
        
        public bool Resource_CanPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("Resource_CanPost::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("Resource_CanPost", new object[] { ResourceFolder_Fields, Resource_Fields });
        }
        
        public void Resource_AfterPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("Resource_AfterPost::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            // As a void event, nothing from ExecuteMethod is returned to the caller or inspected
            // here.
            ExecuteMethod("Resource_AfterPost", new object[] { ResourceFolder_Fields, Resource_Fields });
            return;
        }
        
        public bool Resource_CanDelete(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("Resource_CanDelete::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("Resource_CanDelete", new object[] { ResourceFolder_Fields, Resource_Fields });
        }
        
        public void ResourceFolder_MoveTo(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("ResourceFolder_MoveTo::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            // Although named for the folder, this forwards the resource field object as well, in
            // the same folder-then-resource order as the Resource_ methods.
            ExecuteMethod("ResourceFolder_MoveTo", new object[] { ResourceFolder_Fields, Resource_Fields });
            return;
        }
        
        public bool ResourceFolder_FieldCanChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName, dynamic newValue)
        {            
            _logger.Trace("ResourceFolder_FieldCanChange::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")" + "  newValue(" + "newValue-dynamic" + ")");
            // newValue goes into the array as object; being dynamic, it is never logged, only
            // named by placeholder.
            return (bool)ExecuteMethod("ResourceFolder_FieldCanChange", new object[] { ResourceFolder_Fields, Resource_Fields, fieldName, newValue });
        }
        
        public void ResourceFolder_FieldChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName)
        {            
            _logger.Trace("ResourceFolder_FieldChange::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")" + "  fieldName(" + fieldName.LogParam() + ")");
            ExecuteMethod("ResourceFolder_FieldChange", new object[] { ResourceFolder_Fields, Resource_Fields, fieldName });
            return;
        }
        
        public void ResourceFolder_New(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("ResourceFolder_New::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            ExecuteMethod("ResourceFolder_New", new object[] { ResourceFolder_Fields, Resource_Fields });
            return;
        }
        
        public bool ResourceFolder_CanPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("ResourceFolder_CanPost::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            // Like every check in this class, the answer comes solely from ExecuteMethod; no
            // condition is added here.
            return (bool)ExecuteMethod("ResourceFolder_CanPost", new object[] { ResourceFolder_Fields, Resource_Fields });
        }
        
        public void ResourceFolder_AfterPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("ResourceFolder_AfterPost::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            ExecuteMethod("ResourceFolder_AfterPost", new object[] { ResourceFolder_Fields, Resource_Fields });
            return;
        }
        
        public bool ResourceFolder_CanDelete(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {            
            _logger.Trace("ResourceFolder_CanDelete::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")");
            return (bool)ExecuteMethod("ResourceFolder_CanDelete", new object[] { ResourceFolder_Fields, Resource_Fields });
        }
        
        public void EnterModule()
        {            
            _logger.Trace("EnterModule::");
            // The argument array is empty rather than null when the event has no parameters.
            ExecuteMethod("EnterModule", new object[] {  });
            return;
        }
        
        public void ExitModule()
        {            
            _logger.Trace("ExitModule::");
            ExecuteMethod("ExitModule", new object[] {  });
            return;
        }
        
        public void DialogBox(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string name, bool isOpen)
        {            
            // name goes in unchanged and isOpen is boxed into the array as a bool; LogParam output
            // is used only in the trace line.
            _logger.Trace("DialogBox::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")" + "  name(" + name.LogParam() + ")" + "  isOpen(" + isOpen.LogParam() + ")");
            ExecuteMethod("DialogBox", new object[] { ResourceFolder_Fields, Resource_Fields, name, isOpen });
            return;
        }
        
        public bool Resource_ActionCanExecute(dynamic ResourceFolder_Fields, dynamic Resource_Fields, dynamic ActiveTreeSelection, string actionName)
        {            
            _logger.Trace("Resource_ActionCanExecute::ResourceFolder_Fields(" + "ResourceFolder_Fields-dynamic" + ")" + "  Resource_Fields(" + "Resource_Fields-dynamic" + ")" + "  ActiveTreeSelection(" + "ActiveTreeSelection-dynamic" + ")" + "  actionName(" + actionName.LogParam() + ")");
            // The active tree selection sits third, between the two field objects and the action
            // name, matching the parameter list.
            return (bool)ExecuteMethod("Resource_ActionCanExecute", new object[] { ResourceFolder_Fields, Resource_Fields, ActiveTreeSelection, actionName });
        }
        
        public bool GenericCall(string callName, dynamic parameters)
        {            
            _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")" + "  parameters(" + "parameters-dynamic" + ")");
            // Forwards the call name and one dynamic parameters object as a two-element array,
            // with no field objects, and unboxes the answer as bool.
            return (bool)ExecuteMethod("GenericCall", new object[] { callName, parameters });
        }

        /// <summary>
        /// Because this runs in the type initializer, GetCurrentMethod's DeclaringType is this
        /// class, so the logger name is Telsatra.AgiliProve.ALM.COM.ALM_12_53.ComResource.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
