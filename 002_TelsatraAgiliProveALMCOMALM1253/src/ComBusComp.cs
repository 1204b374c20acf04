/*
 * Exposes a set of COM-callable event hooks for components, component folders, component steps and
 * component parameters, plus module enter and exit, dialog, menu-action and generic-call hooks,
 * and passes every one of them on to the inherited ExecuteMethod. Each public method follows the
 * same two steps: it writes a trace line through the shared static logger, then calls
 * ExecuteMethod with a literal hook name followed by its own arguments in declaration order. The
 * entity hooks all pass the same four field objects, with some adding a field name, new value,
 * dialog name and open flag, or tree selection and action name. The methods returning bool unbox
 * whatever ExecuteMethod returns, so the decision itself is made entirely behind ExecuteMethod.
 * The class keeps no state of its own beyond the logger, so the hooks can be called in any order.
 */
using System.Runtime.InteropServices;
using Telsatra.AgiliProve.ALM.COM;
using Telsatra.Analyzer.Log;

///
///    Agili Prove(First) COM module for ALM 12.53
///

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
	/// <summary>
	/// ComVisible(true) exposes the class to COM clients, and ClassInterfaceType.AutoDual generates
	/// a dual class interface that supports both late binding by name through IDispatch and early
	/// binding through a vtable. With AutoDual, the vtable layout follows the order of the public
	/// members. Inserting, removing or reordering methods here can therefore break early-bound
	/// clients built against the old layout. Renaming a method breaks clients that bind to it by
	/// name.
	/// </summary>
	[AnalyzeLogging]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class ComBusComp : ComBaseEntity
	{
		/// <summary>
		/// The logger is named after the declaring type's full name, obtained by reflection at type
		/// initialisation. The log category therefore follows the class if it is renamed or moved
		/// to another namespace. It is static, so every instance created by COM clients writes
		/// through the same logger.
		/// </summary>
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

		/// <Name>Component_MoveTo</Name>
		public void Component_MoveTo(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The four object arguments appear in the trace only as fixed placeholder text such as
			// "Component_Fields-dynamic", never as their contents. The log records that the hook
			// fired, but not which record it concerned.
			_logger.Trace("Component_MoveTo::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The string literal, not the C# method name, is what tells ExecuteMethod which hook
			// is running. If the method is renamed, or this text is copied to a new hook, the two
			// can silently diverge.
			ExecuteMethod("Component_MoveTo", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>Component_FieldCanChange</Name>
		/// <ModuleMember>ComponentModuleBase</ModuleMember>
		public bool Component_FieldCanChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName, object newValue)
		{
			// Only fieldName goes through LogParam. newValue is written as a constant placeholder,
			// so the value being proposed for the field never reaches the log.
			_logger.Trace("Component_FieldCanChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(" + "newValue-dynamic" + ")");
			// ExecuteMethod's result is unboxed with a direct cast, so it must be a boxed bool. A
			// null result raises NullReferenceException and any other type raises
			// InvalidCastException, and COM interop turns either into a failure HRESULT for the
			// caller instead of a true or false answer.
			return (bool)ExecuteMethod("Component_FieldCanChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName, newValue);
		}

		/// <Name>Component_FieldChange</Name>
		/// <ModuleMember>ComponentModuleBase</ModuleMember>
		public void Component_FieldChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName)
		{
			// Unlike the FieldCanChange trace, there is no new-value placeholder here, because
			// this hook receives only the field name after the four field objects.
			_logger.Trace("Component_FieldChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");
			// This is void, so anything ExecuteMethod returns is discarded. Exceptions still
			// propagate out to the COM caller.
			ExecuteMethod("Component_FieldChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName);
		}

		/// <Name>Component_New</Name>
		/// <ModuleMember>ComponentFactory</ModuleMember>
		public void Component_New(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The trace carries the same four placeholders as every other entity hook in this
			// class, so log lines differ only in the hook name before "::".
			_logger.Trace("Component_New::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// All four field objects are forwarded even though the hook is about a single
			// component. Every entity forwarder here passes the same four-object set in the same
			// order: folder, component, step, parameter.
			ExecuteMethod("Component_New", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>Component_CanPost</Name>
		/// <ModuleMember>ComponentFactory</ModuleMember>
		public bool Component_CanPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The trace is written before the check runs, so the log shows the attempt even when
			// ExecuteMethod throws or returns a non-bool.
			_logger.Trace("Component_CanPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The unboxed result goes straight back to the COM caller with no default value.
			// Whatever ExecuteMethod yields alone decides what this method reports.
			return (bool)ExecuteMethod("Component_CanPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>Component_CanDelete</Name>
		/// <ModuleMember>ComponentModuleBase</ModuleMember>
		public bool Component_CanDelete(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Tracing happens on every call, so frequent delete checks produce one trace line
			// each.
			_logger.Trace("Component_CanDelete::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// Same unboxing rule as the other bool hooks: ExecuteMethod must hand back a boxed
			// bool for this to return normally.
			return (bool)ExecuteMethod("Component_CanDelete", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>Component_AfterPost</Name>
		/// <ModuleMember>ComponentModuleBase</ModuleMember>
		public void Component_AfterPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// AfterPost is traced in the same format as CanPost, so the pair of lines in a log
			// brackets a single post of one component.
			_logger.Trace("Component_AfterPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// Void forwarder: any value ExecuteMethod produces for this hook is dropped.
			ExecuteMethod("Component_AfterPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentFolder_MoveTo</Name>
		public void ComponentFolder_MoveTo(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// From here the folder hooks repeat the component pattern exactly. Only the
			// "ComponentFolder_" prefix in the trace and in the hook name differs, and the
			// argument list is unchanged.
			_logger.Trace("ComponentFolder_MoveTo::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The hook name carries the "ComponentFolder_" prefix. ExecuteMethod gets no other
			// signal that a folder, rather than a component, is being moved.
			ExecuteMethod("ComponentFolder_MoveTo", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentFolder_FieldCanChange</Name>
		/// <ModuleMember>ComponentFolderModuleBase</ModuleMember>
		public bool ComponentFolder_FieldCanChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName, object newValue)
		{
			// fieldName is logged by value and newValue only as a placeholder, as in the component
			// version of this hook.
			_logger.Trace("ComponentFolder_FieldCanChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(" + "newValue-dynamic" + ")");
			// Six arguments follow the hook name: the four field objects, then fieldName, then
			// newValue. A handler reading them by position depends on this order.
			return (bool)ExecuteMethod("ComponentFolder_FieldCanChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName, newValue);
		}

		/// <Name>ComponentFolder_FieldChange</Name>
		/// <ModuleMember>ComponentFolderModuleBase</ModuleMember>
		public void ComponentFolder_FieldChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName)
		{
			// The trace omits any new value, matching the five-argument shape of this hook.
			_logger.Trace("ComponentFolder_FieldChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");
			// The field name is the fifth argument after the hook name, following the four field
			// objects.
			ExecuteMethod("ComponentFolder_FieldChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName);
		}

		/// <Name>ComponentFolder_New</Name>
		/// <ModuleMember>ComponentFolderFactory</ModuleMember>
		public void ComponentFolder_New(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The folder-creation trace uses the same placeholder-only format, so the new folder's
			// data is not visible in the log.
			_logger.Trace("ComponentFolder_New::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The call is void and passes the four objects unchanged. Any defaults for the new
			// folder would have to be applied through those objects by whatever ExecuteMethod
			// runs.
			ExecuteMethod("ComponentFolder_New", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentFolder_CanPost</Name>
		/// <ModuleMember>ComponentFolderFactory</ModuleMember>
		public bool ComponentFolder_CanPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The trace is emitted before the post decision is made.
			_logger.Trace("ComponentFolder_CanPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// Returns the unboxed decision. A non-bool or null result surfaces to COM as an error
			// rather than as false.
			return (bool)ExecuteMethod("ComponentFolder_CanPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentFolder_CanDelete</Name>
		/// <ModuleMember>ComponentFolderModuleBase</ModuleMember>
		public bool ComponentFolder_CanDelete(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The trace line is identical in shape to the component delete check except for the
			// prefix.
			_logger.Trace("ComponentFolder_CanDelete::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The folder delete decision relies entirely on ExecuteMethod's boxed bool result.
			return (bool)ExecuteMethod("ComponentFolder_CanDelete", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentFolder_AfterPost</Name>
		/// <ModuleMember>ComponentFolderModuleBase</ModuleMember>
		public void ComponentFolder_AfterPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The after-post trace for folders mirrors the component one.
			_logger.Trace("ComponentFolder_AfterPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The return value is ignored because the method is void.
			ExecuteMethod("ComponentFolder_AfterPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentStep_MoveTo</Name>
		public void ComponentStep_MoveTo(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The step hooks start here with the "ComponentStep_" prefix and the same four-object
			// argument list.
			_logger.Trace("ComponentStep_MoveTo::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The move hook name for steps is passed as a literal. The step object is third in the
			// argument order, after the folder and component objects.
			ExecuteMethod("ComponentStep_MoveTo", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentStep_FieldCanChange</Name>
		/// <ModuleMember>ComponentStepModuleBase</ModuleMember>
		public bool ComponentStep_FieldCanChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName, object newValue)
		{
			// fieldName goes through LogParam, while the proposed step value appears only as
			// "newValue-dynamic".
			_logger.Trace("ComponentStep_FieldCanChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(" + "newValue-dynamic" + ")");
			// Same six-argument order and bool unboxing as the other FieldCanChange forwarders.
			return (bool)ExecuteMethod("ComponentStep_FieldCanChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName, newValue);
		}

		/// <Name>ComponentStep_FieldChange</Name>
		/// <ModuleMember>ComponentStepModuleBase</ModuleMember>
		public void ComponentStep_FieldChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName)
		{
			// Traced with the field name only.
			_logger.Trace("ComponentStep_FieldChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");
			// The void call forwards the field name after the four objects.
			ExecuteMethod("ComponentStep_FieldChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName);
		}

		/// <Name>ComponentStep_New</Name>
		/// <ModuleMember>ComponentStepFactory</ModuleMember>
		public void ComponentStep_New(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Step creation is traced before it is forwarded.
			_logger.Trace("ComponentStep_New::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// All four objects are passed, so a handler for a new step also receives the folder,
			// component and parameter objects.
			ExecuteMethod("ComponentStep_New", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentStep_CanPost</Name>
		/// <ModuleMember>ComponentStepFactory</ModuleMember>
		public bool ComponentStep_CanPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The trace precedes the step post decision.
			_logger.Trace("ComponentStep_CanPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The step post decision is unboxed from ExecuteMethod's result.
			return (bool)ExecuteMethod("ComponentStep_CanPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentStep_CanDelete</Name>
		/// <ModuleMember>ComponentStepModuleBase</ModuleMember>
		public bool ComponentStep_CanDelete(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Traced like the other delete checks.
			_logger.Trace("ComponentStep_CanDelete::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The bool result is returned directly to the COM caller.
			return (bool)ExecuteMethod("ComponentStep_CanDelete", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentStep_AfterPost</Name>
		/// <ModuleMember>ComponentStepModuleBase</ModuleMember>
		public void ComponentStep_AfterPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Step after-post trace.
			_logger.Trace("ComponentStep_AfterPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// Void call; nothing is returned.
			ExecuteMethod("ComponentStep_AfterPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentParameter_MoveTo</Name>
		public void ComponentParameter_MoveTo(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// The parameter hooks follow with the "ComponentParameter_" prefix. The parameter
			// object stays fourth in the argument list.
			_logger.Trace("ComponentParameter_MoveTo::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The parameter move hook name is passed as a literal string to ExecuteMethod.
			ExecuteMethod("ComponentParameter_MoveTo", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentParameter_FieldCanChange</Name>
		/// <ModuleMember>ComponentParameterModuleBase</ModuleMember>
		public bool ComponentParameter_FieldCanChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName, object newValue)
		{
			// As elsewhere, only fieldName is logged by value.
			_logger.Trace("ComponentParameter_FieldCanChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(" + "newValue-dynamic" + ")");
			// The six forwarded arguments keep the same order, and the result must be a boxed
			// bool.
			return (bool)ExecuteMethod("ComponentParameter_FieldCanChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName, newValue);
		}

		/// <Name>ComponentParameter_FieldChange</Name>
		/// <ModuleMember>ComponentParameterModuleBase</ModuleMember>
		public void ComponentParameter_FieldChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string fieldName)
		{
			// The parameter field-change trace carries no new value.
			_logger.Trace("ComponentParameter_FieldChange::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");
			// Five arguments follow the hook name, ending with fieldName.
			ExecuteMethod("ComponentParameter_FieldChange", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, fieldName);
		}

		/// <Name>ComponentParameter_New</Name>
		/// <ModuleMember>ComponentParameterFactory</ModuleMember>
		public void ComponentParameter_New(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Parameter creation trace.
			_logger.Trace("ComponentParameter_New::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The void forwarder passes the four objects unchanged.
			ExecuteMethod("ComponentParameter_New", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentParameter_CanPost</Name>
		/// <ModuleMember>ComponentParameterFactory</ModuleMember>
		public bool ComponentParameter_CanPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Traced before the post decision.
			_logger.Trace("ComponentParameter_CanPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The decision is unboxed from ExecuteMethod's result.
			return (bool)ExecuteMethod("ComponentParameter_CanPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentParameter_CanDelete</Name>
		/// <ModuleMember>ComponentParameterModuleBase</ModuleMember>
		public bool ComponentParameter_CanDelete(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Parameter delete check trace.
			_logger.Trace("ComponentParameter_CanDelete::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// The delete decision comes back from ExecuteMethod as a boxed bool.
			return (bool)ExecuteMethod("ComponentParameter_CanDelete", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>ComponentParameter_AfterPost</Name>
		/// <ModuleMember>ComponentParameterModuleBase</ModuleMember>
		public void ComponentParameter_AfterPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields)
		{
			// Parameter after-post trace.
			_logger.Trace("ComponentParameter_AfterPost::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)");
			// Void; any result is discarded.
			ExecuteMethod("ComponentParameter_AfterPost", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields);
		}

		/// <Name>EnterModule</Name>
		/// <Description>Module activation controller</Description>
		/// <ModuleMember>IBaseModule</ModuleMember>
		public void EnterModule()
		{
			// The trace ends right after "::" because there are no arguments to record.
			_logger.Trace("EnterModule::");
			// Only the hook name is passed here, while other hooks pass up to six arguments after
			// it. ExecuteMethod therefore accepts a varying number of arguments following the
			// name.
			ExecuteMethod("EnterModule");
		}

		/// <Name>ExitModule</Name>
		/// <Description>Module deactivation controller</Description>
		/// <ModuleMember>IBaseModule</ModuleMember>
		public void ExitModule()
		{
			// As with EnterModule, the trace holds only the hook name.
			_logger.Trace("ExitModule::");
			// Forwarded with no arguments, mirroring EnterModule.
			ExecuteMethod("ExitModule");
		}

		/// <Name>DialogBox</Name>
		/// <ModuleMember>IBaseModule</ModuleMember>
		public void DialogBox(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, string name, bool isOpen)
		{
			// Both name and isOpen go through LogParam, so the dialog name and whether it is
			// opening or closing are recorded, unlike the field objects.
			_logger.Trace("DialogBox::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  name(" + name.LogParam() + ")  isOpen(" + isOpen.LogParam() + ")");
			// After the four field objects come the dialog name and then the isOpen flag. Swapping
			// their order in the signature would change what ExecuteMethod receives.
			ExecuteMethod("DialogBox", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, name, isOpen);
		}

		/// <Name>Component_ActionCanExecute</Name>
		/// <Description>Define conditions to enable/disable an Explorer Right click menu option.
		/// Called when an Explorer right click menu option is to be enabled or disabled.
		/// To use, put your condition in an If statement or a Select Case statement using the actionName.
		/// Evaluate the condition, and return True or False to this routine. False will disable the menu option.</Description>
		/// <ModuleMember>ComponentModuleBase</ModuleMember>
		public bool Component_ActionCanExecute(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParameter_Fields, object ActiveTreeSelection, string actionName)
		{
			// ActiveTreeSelection is logged only as a placeholder, while actionName is logged by
			// value. The trace therefore shows which menu action was checked but not what was
			// selected.
			_logger.Trace("Component_ActionCanExecute::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)  Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParameter_Fields(ComponentParameter_Fields-dynamic)  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName(" + actionName.LogParam() + ")");
			// ActiveTreeSelection and actionName are forwarded after the four field objects. The
			// bool that comes back decides whether the menu option stays enabled, and a non-bool
			// result raises an error instead.
			return (bool)ExecuteMethod("Component_ActionCanExecute", ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParameter_Fields, ActiveTreeSelection, actionName);
		}

		/// <Name>GenericCall</Name>
		/// <Description>Enable to retrieve and manipulate outside information when using GUI Customization.
		/// 
		/// This method is fire in addtion to the default method 'Execute" in DialogBoxCallBack event Reference below:
		/// Function DialogBox_Callback(ByVal Arg1)
		///   If Arg1("DialogName") = "DialogBoxVBScript" Then
		///     If UCase(TypeName(Arg1("DialogField"))) = "COMXMLREQUESTENQUIRY" Then
		///       GenericCall Arg1("DialogTransactionName"), Arg1("DialogField").Request.Enquiry
		///     End If
		///   End If
		/// End Function</Description>
		/// <ModuleMember>IGenericCall</ModuleMember>
		public bool GenericCall(string callName, object parameters)
		{
			// callName is logged by value and parameters only as a placeholder.
			_logger.Trace("GenericCall::callName(" + callName.LogParam() + ")  parameters(parameters-dynamic)");
			// This is the only bool hook here without field objects: just callName and parameters
			// follow the hook name. The result goes through the same bool unboxing as the others.
			return (bool)ExecuteMethod("GenericCall", callName, parameters);
		}
	}
}
