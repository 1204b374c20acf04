using System.Linq;
using System.Runtime.InteropServices;
using Telsatra.AgiliProve.ALM.COM;
using Telsatra.Analyzer.Log;

///
///    Agili Prove(First) COM module for ALM 12.53
///

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
	/// <summary>
	/// Exposes the defect workflow events to COM in the same trace-then-dispatch form as the
	/// component class, but each event carries a single Defect_Fields object instead of four.
	/// </summary>
	[AnalyzeLogging]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class ComDefect : ComBaseEntity
	{
		/// <summary>
		/// The logger is named from the declaring type found by reflection, so these entries are
		/// filed under ComDefect.
		/// </summary>
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

		/// <Name>Defect_MoveTo</Name>
		public void Defect_MoveTo(object Defect_Fields)
		{
			_logger.Trace("Defect_MoveTo::Defect_Fields(Defect_Fields-dynamic)");
			// The event name string is the dispatch key and matches the method and Name tag.
			ExecuteMethod("Defect_MoveTo", Defect_Fields);
		}

		/// <Name>Defect_FieldCanChange</Name>
		/// <Description>Called for controlling the modification of field values of the defect</Description>
		public bool Defect_FieldCanChange(object Defect_Fields, string fieldName, object newValue)
		{
			// newValue is written as a marker, not its value; fieldName goes through LogParam.
			_logger.Trace("Defect_FieldCanChange::Defect_Fields(Defect_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(" + "newValue-dynamic" + ")");
			// The dispatcher result is unboxed to bool, and a null or non-bool value throws rather
			// than permitting the change.
			return (bool)ExecuteMethod("Defect_FieldCanChange", Defect_Fields, fieldName, newValue);
		}

		/// <Name>Defect_FieldChange</Name>
		/// <Description>Called when a defect field is changed</Description>
		public void Defect_FieldChange(object Defect_Fields, string fieldName)
		{
			_logger.Trace("Defect_FieldChange::Defect_Fields(Defect_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");
			ExecuteMethod("Defect_FieldChange", Defect_Fields, fieldName);
		}

		/// <Name>Defect_New</Name>
		/// <Description>Called when creating a new defect, or when changing defect field values</Description>
		public void Defect_New(object Defect_Fields)
		{
			_logger.Trace("Defect_New::Defect_Fields(Defect_Fields-dynamic)");
			ExecuteMethod("Defect_New", Defect_Fields);
		}

		/// <Name>Defect_CanPost</Name>
		/// <Description>Called before a defect is added to the database</Description>
		public bool Defect_CanPost(object Defect_Fields)
		{
			_logger.Trace("Defect_CanPost::Defect_Fields(Defect_Fields-dynamic)");
			// The post answer is returned as the dispatcher's bool, with no default supplied here.
			return (bool)ExecuteMethod("Defect_CanPost", Defect_Fields);
		}

		/// <Name>Defect_CanDelete</Name>
		/// <Description>Called before a defect is deleted from the database</Description>
		public bool Defect_CanDelete(object Defect_Fields)
		{
			_logger.Trace("Defect_CanDelete::Defect_Fields(Defect_Fields-dynamic)");
			// The delete answer is cast the same way, so this event name must yield a boolean.
			return (bool)ExecuteMethod("Defect_CanDelete", Defect_Fields);
		}

		/// <Name>Defect_AfterPost</Name>
		/// <Description>Called after a defect is added to the database</Description>
		public void Defect_AfterPost(object Defect_Fields)
		{
			_logger.Trace("Defect_AfterPost::Defect_Fields(Defect_Fields-dynamic)");
			ExecuteMethod("Defect_AfterPost", Defect_Fields);
		}

		/// <Name>EnterModule</Name>
		/// <Description>Module activation controller</Description>
		/// <ModuleMember>IBaseModule</ModuleMember>
		public void EnterModule()
		{
			_logger.Trace("EnterModule::");
			ExecuteMethod("EnterModule");
		}

		/// <Name>ExitModule</Name>
		/// <Description>Module deactivation controller</Description>
		/// <ModuleMember>IBaseModule</ModuleMember>
		public void ExitModule()
		{
			_logger.Trace("ExitModule::");
			ExecuteMethod("ExitModule");
		}

		/// <Name>DialogBox</Name>
		/// <ModuleMember>IBaseModule</ModuleMember>
		public void DialogBox(object Defect_Fields, string name, bool isOpen)
		{
			_logger.Trace("DialogBox::Defect_Fields(Defect_Fields-dynamic)  name(" + name.LogParam() + ")  isOpen(" + isOpen.LogParam() + ")");
			// The dialog name and open flag follow Defect_Fields in the forwarded arguments.
			ExecuteMethod("DialogBox", Defect_Fields, name, isOpen);
		}

		/// <Name>Defect_ActionCanExecute</Name>
		/// <Description>Define conditions to enable/disable an Explorer Right click menu option.
		/// Called when an Explorer right click menu option is to be enabled or disabled.
		/// To use, put your condition in an If statement or a Select Case statement using the actionName.
		/// Evaluate the condition, and return True or False to this routine. False will disable the menu option.</Description>
		public bool Defect_ActionCanExecute(object Defect_Fields, object ActiveTreeSelection, string actionName)
		{
			_logger.Trace("Defect_ActionCanExecute::Defect_Fields(Defect_Fields-dynamic)  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName(" + actionName.LogParam() + ")");
			// The dispatcher receives the defect fields, the tree selection and the action name in
			// that order, and its answer is returned to the caller as a bool.
			return (bool)ExecuteMethod("Defect_ActionCanExecute", Defect_Fields, ActiveTreeSelection, actionName);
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
		public bool GenericCall(string callName, object parameters)
		{
			_logger.Trace("GenericCall::callName(" + callName.LogParam() + ")  parameters(parameters-dynamic)");
			// Only the call name and parameters are forwarded, with no defect fields, and the
			// result is cast to bool.
			return (bool)ExecuteMethod("GenericCall", callName, parameters);
		}
	}
}
