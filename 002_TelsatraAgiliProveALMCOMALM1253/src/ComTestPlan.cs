/*
 * Exposes a COM-callable object whose public methods are entry points for test-plan entities,
 * grouped by name prefix: Test, TestFolder, DesignStep, TestConfiguration and TestParams, plus
 * module, dialog, action and generic calls. Every method follows the same two steps. It first
 * writes a Trace line naming itself and its arguments. It then hands its arguments, in declaration
 * order, to the inherited ExecuteMethod along with its own name as a string. Methods declared bool
 * unbox ExecuteMethod's result, and void methods discard it. The only state the class holds is the
 * static logger, so calls may arrive in any order.
 */
namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using AgiliProve;
    using log4net;
    using Telsatra.Analyzer.Log;

    /// <summary>
    /// ComVisible(true) with ClassInterfaceType.AutoDual makes COM generate a dual class interface
    /// from the public members, and the layout of that interface follows their declaration order.
    /// Adding, removing, renaming or reordering a public method, or changing a parameter list,
    /// therefore changes the interface that early-bound COM clients were built against. Append new
    /// members at the end and leave existing signatures as they are.
    /// </summary>
    [AnalyzeLogging()]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ComTestPlan : ComBaseEntity
    {
        #region Static Fields
        /// <summary>
        /// The new modifier hides a _logger member inherited from ComBaseEntity, so calls in this
        /// class go to this field and not the base one. In a static field initializer,
        /// GetCurrentMethod returns the type's static constructor, whose DeclaringType is
        /// ComTestPlan. The logger is therefore named by this class's full name, and these trace
        /// lines can be filtered apart from the base class's output.
        /// </summary>
        private static new ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        #endregion
        #region Public Methods and Operators
        /// <summary>
        /// This is the shape of the void wrappers. It takes the five entity field objects, traces
        /// the call, forwards them and ignores anything ExecuteMethod returns. Most later methods
        /// take the same five objects in the same order, so the receiver can read them by position.
        /// </summary>
        public void Test_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            // Object arguments are never formatted into the message. The literal "-dynamic"
            // placeholders appear in their place, so the trace records which entry point ran but
            // not the contents of the field objects. Only string and bool parameters, in the
            // methods that have them, go through LogParam.
            _logger.Trace("Test_MoveTo::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            // The string passed is exactly the method's own name, and the array lists the
            // parameters in signature order. If either the method name or the literal is changed
            // without the other, they no longer match. With every element typed object, new[]
            // infers object[].
            this.ExecuteMethod("Test_MoveTo", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// This is the field-veto variant. It adds fieldName and newValue after the five field
        /// objects, so the forwarded array has seven elements: the five objects, then the name,
        /// then the proposed value.
        /// </summary>
        public bool Test_FieldCanChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName, object newValue)
        {
            // fieldName is rendered through LogParam, but newValue is logged only as a placeholder
            // because it is typed object. Changing a field name's format changes this trace text;
            // changing a value does not.
            _logger.Trace("Test_FieldCanChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(newValue-dynamic)");

            // The (bool) cast is an unboxing conversion, so ExecuteMethod must return a boxed
            // bool. A null result throws NullReferenceException and any other type throws
            // InvalidCastException. No try/catch wraps the call, so those exceptions, and any
            // thrown by ExecuteMethod itself, reach the COM caller.
            return (bool)this.ExecuteMethod("Test_FieldCanChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName, newValue });
        }

        /// <summary>
        /// FieldChange carries fieldName but no new value, so it forwards six elements. Receivers
        /// indexing by position must not expect a seventh element here, as they would for
        /// FieldCanChange.
        /// </summary>
        public void Test_FieldChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName)
        {
            _logger.Trace("Test_FieldChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");

            // Here the array mixes object and string elements, and new[] still infers object[]
            // because string converts implicitly to object.
            this.ExecuteMethod("Test_FieldChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName });
        }

        /// <summary>
        /// Test_New forwards the same five objects as MoveTo under a different name string. The
        /// receiver can tell the two calls apart only by that string.
        /// </summary>
        public void Test_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_New::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("Test_New", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// Test_CanPost returns ExecuteMethod's answer unchanged after unboxing. No default value
        /// applies here, so a missing or non-bool result is an exception rather than false.
        /// </summary>
        public bool Test_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_CanPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("Test_CanPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// Test_CanDelete has the same five-argument, bool-returning shape as CanPost and is
        /// subject to the same unboxing rule.
        /// </summary>
        public bool Test_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_CanDelete::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("Test_CanDelete", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// Test_AfterPost is void, so whatever ExecuteMethod returns is discarded.
        /// </summary>
        public void Test_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_AfterPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("Test_AfterPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }
        /// <summary>
        /// The component and flow checks that follow, from here through
        /// Test_CanRemoveFlowsFromTest, exist only under the Test prefix. The TestFolder,
        /// DesignStep, TestConfiguration and TestParams groups have no counterparts for them.
        /// </summary>
        public bool Test_CanAddComponentsToTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_CanAddComponentsToTest::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");
            
            // As with every bool method here, the result is unboxed directly. A receiver that
            // returns nothing for this name makes the cast throw.
            return (bool)this.ExecuteMethod("Test_CanAddComponentsToTest", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// Test_CanRemoveComponentsFromTest has the same five-argument array and unboxing as its
        /// add counterpart. Only the name string differs.
        /// </summary>
        public bool Test_CanRemoveComponentsFromTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_CanRemoveComponentsFromTest::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");
            
            return (bool)this.ExecuteMethod("Test_CanRemoveComponentsFromTest", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// Test_CanAddFlowsToTest follows the same pattern, keyed by its own name string.
        /// </summary>
        public bool Test_CanAddFlowsToTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_CanAddFlowsToTest::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");
            
            return (bool)this.ExecuteMethod("Test_CanAddFlowsToTest", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// Test_CanRemoveFlowsFromTest ends the Test-only checks. It is the last method that
        /// forwards a Test_-prefixed name, apart from Test_ActionCanExecute further down.
        /// </summary>
        public bool Test_CanRemoveFlowsFromTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("Test_CanRemoveFlowsFromTest::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");
            
            return (bool)this.ExecuteMethod("Test_CanRemoveFlowsFromTest", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }
        /// <summary>
        /// The TestFolder group repeats the Test group's signatures, from MoveTo through AfterPost.
        /// It still passes all five field objects, not only the folder's, and the argument order is
        /// unchanged.
        /// </summary>
        public void TestFolder_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            // Apart from the leading method name, the trace text here is identical to the Test
            // group's. The prefix is the only way to tell the groups apart in the log.
            _logger.Trace("TestFolder_MoveTo::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestFolder_MoveTo", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestFolder_FieldCanChange uses the same seven-element layout as Test_FieldCanChange, and
        /// the same boxed-bool rule applies to its result.
        /// </summary>
        public bool TestFolder_FieldCanChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName, object newValue)
        {
            _logger.Trace("TestFolder_FieldCanChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(newValue-dynamic)");

            // The folder prefix in this literal is what routes the call away from the Test_
            // handling, which receives an identical array.
            return (bool)this.ExecuteMethod("TestFolder_FieldCanChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName, newValue });
        }

        /// <summary>
        /// TestFolder_FieldChange forwards six elements, with fieldName last, and has no value
        /// argument.
        /// </summary>
        public void TestFolder_FieldChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName)
        {
            _logger.Trace("TestFolder_FieldChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");

            this.ExecuteMethod("TestFolder_FieldChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName });
        }

        /// <summary>
        /// TestFolder_New forwards the five objects in the usual order.
        /// </summary>
        public void TestFolder_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestFolder_New::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestFolder_New", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestFolder_CanPost unboxes its result to bool, so ExecuteMethod must return a bool for
        /// this name.
        /// </summary>
        public bool TestFolder_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestFolder_CanPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("TestFolder_CanPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestFolder_CanDelete follows the same unboxing rule as every other bool entry point.
        /// </summary>
        public bool TestFolder_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestFolder_CanDelete::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("TestFolder_CanDelete", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestFolder_AfterPost is void and discards the result.
        /// </summary>
        public void TestFolder_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestFolder_AfterPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestFolder_AfterPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }
        /// <summary>
        /// The DesignStep group has the same signature set as the TestFolder group. All five field
        /// objects are passed even though the name targets design steps.
        /// </summary>
        public void DesignStep_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("DesignStep_MoveTo::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("DesignStep_MoveTo", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// DesignStep_FieldCanChange builds a seven-element array: the five objects, then
        /// fieldName, then newValue.
        /// </summary>
        public bool DesignStep_FieldCanChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName, object newValue)
        {
            _logger.Trace("DesignStep_FieldCanChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(newValue-dynamic)");

            // A null or non-bool return for this name makes the cast throw, so the result of a
            // field veto cannot be left unset.
            return (bool)this.ExecuteMethod("DesignStep_FieldCanChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName, newValue });
        }

        /// <summary>
        /// DesignStep_FieldChange forwards six elements and carries no proposed value.
        /// </summary>
        public void DesignStep_FieldChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName)
        {
            _logger.Trace("DesignStep_FieldChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");

            this.ExecuteMethod("DesignStep_FieldChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName });
        }

        /// <summary>
        /// DesignStep_New forwards the five-object array under its own name.
        /// </summary>
        public void DesignStep_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("DesignStep_New::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("DesignStep_New", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// DesignStep_CanPost unboxes its result to bool.
        /// </summary>
        public bool DesignStep_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("DesignStep_CanPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("DesignStep_CanPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// DesignStep_CanDelete unboxes its result to bool.
        /// </summary>
        public bool DesignStep_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("DesignStep_CanDelete::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("DesignStep_CanDelete", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// DesignStep_AfterPost is void, and the forwarded call's return value is ignored.
        /// </summary>
        public void DesignStep_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("DesignStep_AfterPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("DesignStep_AfterPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }
        /// <summary>
        /// The forwarded names in this group use the full word TestConfiguration, while the
        /// parameter is called TestConfig_Fields. Only the method name and the string literal must
        /// agree; the parameter name plays no part in dispatch.
        /// </summary>
        public void TestConfiguration_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestConfiguration_MoveTo::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            // The literal "TestConfiguration_MoveTo" has to match this method's name exactly.
            this.ExecuteMethod("TestConfiguration_MoveTo", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestConfiguration_FieldCanChange builds a seven-element array, and its result is unboxed
        /// to bool.
        /// </summary>
        public bool TestConfiguration_FieldCanChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName, object newValue)
        {
            _logger.Trace("TestConfiguration_FieldCanChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(newValue-dynamic)");

            // The same unboxing rule holds here: only a boxed bool is accepted.
            return (bool)this.ExecuteMethod("TestConfiguration_FieldCanChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName, newValue });
        }

        /// <summary>
        /// TestConfiguration_FieldChange forwards six elements, with fieldName last.
        /// </summary>
        public void TestConfiguration_FieldChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName)
        {
            _logger.Trace("TestConfiguration_FieldChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");

            this.ExecuteMethod("TestConfiguration_FieldChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName });
        }

        /// <summary>
        /// TestConfiguration_New forwards the five field objects in the usual order.
        /// </summary>
        public void TestConfiguration_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestConfiguration_New::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestConfiguration_New", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestConfiguration_CanPost unboxes its result to bool.
        /// </summary>
        public bool TestConfiguration_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestConfiguration_CanPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("TestConfiguration_CanPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestConfiguration_CanDelete unboxes its result to bool.
        /// </summary>
        public bool TestConfiguration_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestConfiguration_CanDelete::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("TestConfiguration_CanDelete", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestConfiguration_AfterPost is void and discards the result.
        /// </summary>
        public void TestConfiguration_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestConfiguration_AfterPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestConfiguration_AfterPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }
        /// <summary>
        /// This group's prefix is the plural TestParams, while the parameter is the singular
        /// TestParam_Fields. The forwarded strings use the plural, so a receiver matching on
        /// "TestParam_" would not see these calls.
        /// </summary>
        public void TestParams_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestParams_MoveTo::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            // The literal "TestParams_MoveTo" matches the method name, as it does in every other
            // wrapper.
            this.ExecuteMethod("TestParams_MoveTo", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestParams_FieldCanChange builds a seven-element array and unboxes its result to bool.
        /// </summary>
        public bool TestParams_FieldCanChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName, object newValue)
        {
            _logger.Trace("TestParams_FieldCanChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")  newValue(newValue-dynamic)");

            // A non-bool or null result from ExecuteMethod throws here instead of yielding false.
            return (bool)this.ExecuteMethod("TestParams_FieldCanChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName, newValue });
        }

        /// <summary>
        /// TestParams_FieldChange forwards six elements, with no value argument.
        /// </summary>
        public void TestParams_FieldChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName)
        {
            _logger.Trace("TestParams_FieldChange::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  fieldName(" + fieldName.LogParam() + ")");

            this.ExecuteMethod("TestParams_FieldChange", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, fieldName });
        }

        /// <summary>
        /// TestParams_New forwards the five objects in the usual order.
        /// </summary>
        public void TestParams_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestParams_New::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestParams_New", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestParams_CanPost unboxes its result to bool.
        /// </summary>
        public bool TestParams_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestParams_CanPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("TestParams_CanPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestParams_CanDelete unboxes its result to bool.
        /// </summary>
        public bool TestParams_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestParams_CanDelete::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            return (bool)this.ExecuteMethod("TestParams_CanDelete", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// TestParams_AfterPost is void, and its return value is ignored.
        /// </summary>
        public void TestParams_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace("TestParams_AfterPost::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");

            this.ExecuteMethod("TestParams_AfterPost", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields });
        }

        /// <summary>
        /// EnterModule takes no arguments and has nothing to format, so its trace line is just the
        /// name followed by "::".
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");

            // A zero-length object array is passed rather than null, so a receiver that reads the
            // array's length or iterates it gets an empty sequence.
            this.ExecuteMethod("EnterModule", new object[0]);
        }

        /// <summary>
        /// ExitModule mirrors EnterModule: it logs only its name and forwards nothing.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");

            // It passes the same empty-array convention as EnterModule, never null.
            this.ExecuteMethod("ExitModule", new object[0]);
        }
        /// <summary>
        /// DialogBox appends a dialog name and an open flag after the five field objects, giving
        /// seven elements. Unlike the FieldCanChange methods, it is void.
        /// </summary>
        public void DialogBox(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string name, bool isOpen)
        {
            // Both name and isOpen are rendered through LogParam. A trace line therefore shows,
            // for example, which dialog and whether the flag was true or false, while the field
            // objects stay as placeholders.
            _logger.Trace("DialogBox::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  name(" + name.LogParam() + ")  isOpen(" + isOpen.LogParam() + ")");

            // isOpen is boxed when it is placed in the inferred object[], so the receiver sees a
            // boxed bool at index 6.
            this.ExecuteMethod("DialogBox", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, name, isOpen });
        }

        /// <summary>
        /// Test_ActionCanExecute puts ActiveTreeSelection sixth and actionName seventh. Positional
        /// receivers must not confuse this layout with FieldCanChange, where the string comes sixth
        /// and the object seventh.
        /// </summary>
        public bool Test_ActionCanExecute(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, object ActiveTreeSelection, string actionName)
        {
            // Only actionName is formatted. ActiveTreeSelection, being an object, appears only as
            // a placeholder.
            _logger.Trace("Test_ActionCanExecute::TestFolder_Fields(TestFolder_Fields-dynamic)  Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName(" + actionName.LogParam() + ")");

            // The result is unboxed to bool under the same rule as the other checks.
            return (bool)this.ExecuteMethod("Test_ActionCanExecute", new[] { TestFolder_Fields, Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, ActiveTreeSelection, actionName });
        }

        /// <summary>
        /// GenericCall forwards just two elements, callName then parameters. parameters is placed
        /// as a single element and is not spread into the array.
        /// </summary>
        public bool GenericCall(string callName, object parameters)
        {
            // callName goes through LogParam, but parameters is not rendered, so the trace shows
            // which generic call ran but not its arguments.
            _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")  parameters(parameters-dynamic)");

            // The outer name is always "GenericCall", and the actual call name travels as element
            // 0. The result must be a boxed bool, or the cast throws.
            return (bool)this.ExecuteMethod("GenericCall", new[] { callName, parameters });
        }
        #endregion
    }
}
