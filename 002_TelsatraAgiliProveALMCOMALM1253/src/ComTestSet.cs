/*
 * Exposes a COM-callable object whose methods are event entry points for test-lab folders, test
 * sets and test-set tests, plus module enter and exit, dialog, action and generic calls. Every
 * method takes the same two steps: it writes a trace line naming itself and its arguments, then
 * passes its own name as a string and its arguments, unchanged and in parameter order, to the
 * inherited ExecuteMethod. Methods returning bool cast whatever ExecuteMethod gives back, so that
 * result has to be a boolean. The only state held here is the shared static logger; what each
 * event actually does is decided behind ExecuteMethod.
 */
using Telsatra.Analyzer.Log;
using System;

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    /// <summary>
    /// ComVisible(true) lets COM clients create and call this class, and AutoDual generates a dual
    /// class interface, so callers can bind either early through the vtable or late through
    /// IDispatch. Reordering or removing public methods changes that generated interface.
    /// </summary>
    [AnalyzeLogging]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class ComTestSet : ComBaseEntity
    {
        /// <summary>
        /// In a static field initializer, GetCurrentMethod returns the type initializer, whose
        /// DeclaringType is this class. The logger is therefore named by this class's full name,
        /// and one instance is shared by every object of the class.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// The three leading Object parameters recur in the same order in almost every method here:
        /// folder fields, test-set fields, then test-set-test fields. They are typed as Object so
        /// that COM can pass any object through them.
        /// </summary>
        public void TestSet_MoveTo(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            // Object arguments are not rendered into the trace. Only a fixed placeholder text such
            // as "(TestSet_Fields-dynamic)" is written, so the log shows which call ran, not the
            // field values. The trace prefix is the method name followed by "::".
            _logger.Trace("TestSet_MoveTo::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            // The string key matches the method name exactly, as it does in every method of this
            // class. Keep the literal, the trace prefix and the method name in step when renaming
            // one of them.
            ExecuteMethod("TestSet_MoveTo",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// Answers whether a field may take a new value. fieldName and newValue are appended after
        /// the three field objects, in that order.
        /// </summary>
        public bool TestSet_FieldCanChange(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string fieldName, Object newValue)
        {
            // String and bool parameters are rendered through the LogParam extension, unlike the
            // Object parameters, which get only placeholders.
            _logger.Trace("TestSet_FieldCanChange::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" fieldName("+fieldName.LogParam()+") "+" newValue(newValue-dynamic)" );
            // The cast requires ExecuteMethod to produce a boolean; a null or non-boolean result
            // makes this cast throw instead of returning.
            return (bool)ExecuteMethod("TestSet_FieldCanChange",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,fieldName,newValue);
        }
    
        /// <summary>
        /// Unlike FieldCanChange, this variant carries no new value and returns nothing, so only
        /// the field name goes along with the three field objects.
        /// </summary>
        public void TestSet_FieldChange(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string fieldName)
        {
            _logger.Trace("TestSet_FieldChange::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" fieldName("+fieldName.LogParam()+")" );
            ExecuteMethod("TestSet_FieldChange",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,fieldName);
        }
    
        /// <summary>
        /// A notification with no return value; nothing is returned to the COM caller.
        /// </summary>
        public void TestSet_New(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestSet_New::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TestSet_New",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// The boolean from ExecuteMethod is passed back to the caller as is; no default is applied
        /// here.
        /// </summary>
        public bool TestSet_CanPost(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestSet_CanPost::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            return (bool)ExecuteMethod("TestSet_CanPost",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// Follows the same cast rule as CanPost: a non-boolean result throws rather than yielding
        /// false.
        /// </summary>
        public bool TestSet_CanDelete(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestSet_CanDelete::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            return (bool)ExecuteMethod("TestSet_CanDelete",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// This is a void call, so whatever ExecuteMethod returns is discarded.
        /// </summary>
        public void TestSet_AfterPost(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestSet_AfterPost::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TestSet_AfterPost",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// TestIds is passed as a fourth Object after the three field objects and is logged only as
        /// a placeholder.
        /// </summary>
        public bool TestSet_CanAddTests(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, Object TestIds)
        {
            _logger.Trace("TestSet_CanAddTests::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" TestIds(TestIds-dynamic)" );
            return (bool)ExecuteMethod("TestSet_CanAddTests",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,TestIds);
        }
    
        /// <summary>
        /// Mirrors CanAddTests, but its fourth argument is TSTests rather than an id list. Its
        /// trace also shows only a placeholder for it.
        /// </summary>
        public bool TestSet_CanRemoveTests(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, Object TSTests)
        {
            _logger.Trace("TestSet_CanRemoveTests::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" TSTests(TSTests-dynamic)" );
            return (bool)ExecuteMethod("TestSet_CanRemoveTests",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,TSTests);
        }
    
        /// <summary>
        /// The folder-level events below repeat the test-set group's signatures and argument order;
        /// only the name key sent to ExecuteMethod differs.
        /// </summary>
        public void TestLabFolder_MoveTo(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestLabFolder_MoveTo::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TestLabFolder_MoveTo",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// Same five-argument layout as TestSet_FieldCanChange: three field objects, then
        /// fieldName, then newValue.
        /// </summary>
        public bool TestLabFolder_FieldCanChange(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string fieldName, Object newValue)
        {
            _logger.Trace("TestLabFolder_FieldCanChange::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" fieldName("+fieldName.LogParam()+") "+" newValue(newValue-dynamic)" );
            return (bool)ExecuteMethod("TestLabFolder_FieldCanChange",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,fieldName,newValue);
        }
    
        public void TestLabFolder_FieldChange(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string fieldName)
        {
            _logger.Trace("TestLabFolder_FieldChange::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" fieldName("+fieldName.LogParam()+")" );
            ExecuteMethod("TestLabFolder_FieldChange",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,fieldName);
        }
    
        /// <summary>
        /// A notification with no return value, forwarding the three field objects under its own
        /// name.
        /// </summary>
        public void TestLabFolder_New(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestLabFolder_New::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TestLabFolder_New",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// As in the test-set group, the result must be boolean for the cast to succeed.
        /// </summary>
        public bool TestLabFolder_CanPost(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestLabFolder_CanPost::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            return (bool)ExecuteMethod("TestLabFolder_CanPost",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        public bool TestLabFolder_CanDelete(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestLabFolder_CanDelete::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            return (bool)ExecuteMethod("TestLabFolder_CanDelete",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// A void call; any value ExecuteMethod returns is discarded.
        /// </summary>
        public void TestLabFolder_AfterPost(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TestLabFolder_AfterPost::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TestLabFolder_AfterPost",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// The third group, for tests inside a test set, again takes all three field objects, not
        /// only TSTest_Fields.
        /// </summary>
        public void TSTest_MoveTo(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TSTest_MoveTo::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TSTest_MoveTo",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// fieldName and newValue follow the three field objects; the boolean answer comes straight
        /// from ExecuteMethod.
        /// </summary>
        public bool TSTest_FieldCanChange(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string fieldName, Object newValue)
        {
            _logger.Trace("TSTest_FieldCanChange::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" fieldName("+fieldName.LogParam()+") "+" newValue(newValue-dynamic)" );
            return (bool)ExecuteMethod("TSTest_FieldCanChange",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,fieldName,newValue);
        }
    
        public void TSTest_FieldChange(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string fieldName)
        {
            _logger.Trace("TSTest_FieldChange::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" fieldName("+fieldName.LogParam()+")" );
            ExecuteMethod("TSTest_FieldChange",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,fieldName);
        }
    
        /// <summary>
        /// Same three-argument forwarding as the other New events.
        /// </summary>
        public void TSTest_New(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TSTest_New::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TSTest_New",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        public bool TSTest_CanPost(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TSTest_CanPost::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            return (bool)ExecuteMethod("TSTest_CanPost",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        public bool TSTest_CanDelete(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TSTest_CanDelete::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            return (bool)ExecuteMethod("TSTest_CanDelete",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// A void call that forwards the three field objects and discards any result.
        /// </summary>
        public void TSTest_AfterPost(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields)
        {
            _logger.Trace("TSTest_AfterPost::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic)" );
            ExecuteMethod("TSTest_AfterPost",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields);
        }
    
        /// <summary>
        /// Takes no arguments, so ExecuteMethod receives only the name key and the trace line is
        /// just "EnterModule::".
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::" );
            ExecuteMethod("EnterModule");
        }
    
        /// <summary>
        /// Paired with EnterModule; it likewise forwards only its name.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::" );
            ExecuteMethod("ExitModule");
        }
    
        /// <summary>
        /// name and isOpen are appended after the field objects; both are rendered through LogParam
        /// in the trace.
        /// </summary>
        public void DialogBox(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, string name, bool isOpen)
        {
            _logger.Trace("DialogBox::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" name("+name.LogParam()+") "+" isOpen("+isOpen.LogParam()+")" );
            ExecuteMethod("DialogBox",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,name,isOpen);
        }
    
        /// <summary>
        /// ActiveTreeSelection comes before actionName, and that is the order ExecuteMethod
        /// receives them in. The selection appears only as a placeholder in the trace.
        /// </summary>
        public bool TestSet_ActionCanExecute(Object TestLabFolder_Fields, Object TestSet_Fields, Object TSTest_Fields, Object ActiveTreeSelection, string actionName)
        {
            _logger.Trace("TestSet_ActionCanExecute::TestLabFolder_Fields(TestLabFolder_Fields-dynamic) "+" TestSet_Fields(TestSet_Fields-dynamic) "+" TSTest_Fields(TSTest_Fields-dynamic) "+" ActiveTreeSelection(ActiveTreeSelection-dynamic) "+" actionName("+actionName.LogParam()+")" );
            return (bool)ExecuteMethod("TestSet_ActionCanExecute",TestLabFolder_Fields,TestSet_Fields,TSTest_Fields,ActiveTreeSelection,actionName);
        }
    
        /// <summary>
        /// The one entry point without the three field objects: the caller supplies a call name and
        /// one Object of parameters.
        /// </summary>
        public bool GenericCall(string callName, Object parameters)
        {
            _logger.Trace("GenericCall::callName("+callName.LogParam()+") "+" parameters(parameters-dynamic)" );
            // ExecuteMethod receives the fixed key "GenericCall", followed by callName and then
            // parameters as ordinary arguments. The result must be boolean for the cast to
            // succeed.
            return (bool)ExecuteMethod("GenericCall",callName,parameters);
        }
    }
}
