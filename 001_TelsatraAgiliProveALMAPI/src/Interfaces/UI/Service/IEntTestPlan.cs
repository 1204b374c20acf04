/*
 * Declares the hooks a test-plan handler has to supply: one block of seven per entity (Test,
 * TestFolder, DesignStep, TestConfiguration, TestParams), four further Test-only checks, a
 * DialogBox member and an action check. Every member receives the same five field objects, typed
 * only as object, so the caller passes the whole current context and each implementation casts the
 * ones it needs. The bool members return a decision to the caller, and the void members return
 * nothing. The interface holds no state, so anything kept between calls lives in the implementing
 * class or in the field objects.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    /// <summary>
    /// Implementers must provide every member, because none has a default body here. Adding a
    /// member or changing a signature therefore breaks every implementing class and every call site
    /// at compile time.
    /// </summary>
    public interface IEntTestPlan
    {
        /// <summary>
        /// The five field arguments always come in this order: TestFolder, Test, DesignStep,
        /// TestConfiguration, TestParam. The type names appear only in comments, which the compiler
        /// ignores, and all five are object. A call that swaps two of them still compiles and goes
        /// wrong only when an implementation casts, so call sites must keep this order.
        /// </summary>
        void Test_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// The field name and the proposed value both arrive here, with newValue typed as object,
        /// so a value type comes boxed and must be unboxed to its exact type. For example, if an
        /// int was boxed, (long)newValue throws InvalidCastException while (long)(int)newValue
        /// succeeds. The signature also allows a null newValue. The bool result is the only channel
        /// for the decision.
        /// </summary>
        bool Test_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        /// <summary>
        /// Unlike Test_FieldCanChange this gets only the field name, not the value, so any value it
        /// needs has to be read from the field objects passed in. It has no return value to report
        /// a decision through.
        /// </summary>
        void Test_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName);

        /// <summary>
        /// There are no arguments beyond the five field objects, so anything this sets up has to be
        /// reached through those objects or through the implementing class's own state.
        /// </summary>
        void Test_New(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// No field name is passed, so this check cannot be told which single field led to the call
        /// and can judge only from the objects as a whole.
        /// </summary>
        bool Test_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// This has the same signature as Test_CanPost, but the two are separate members, so an
        /// implementation can allow one and refuse the other for identical field objects.
        /// </summary>
        bool Test_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// This is the void counterpart of Test_CanPost. Its signature gives it no way to return a
        /// result, so the caller sees only changes it makes to the field objects or to the
        /// implementing class.
        /// </summary>
        void Test_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);


        /// <summary>
        /// This and the next three checks exist only for Test and for no other entity in this
        /// interface. None of them is told which components or flows are involved (IEntTestSet's
        /// TestSet_CanAddTests does receive ids), so the answer can depend only on the five field
        /// objects and the implementer's state.
        /// </summary>
        bool Test_CanAddComponentsToTest(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// Adding and removing components are distinct members, so returning true from one says
        /// nothing about the other.
        /// </summary>
        bool Test_CanRemoveComponentsFromTest(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
           object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
           object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// Flows are checked separately from components, so an implementation can allow one kind
        /// and refuse the other for the same Test.
        /// </summary>
        bool Test_CanAddFlowsToTest(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// This completes the add/remove pair for flows and mirrors the component pair above.
        /// </summary>
        bool Test_CanRemoveFlowsFromTest(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /* Telsatra.TestFolder Functions */
        void TestFolder_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// The TestFolder block repeats the Test block's seven hooks with identical parameter
        /// lists. The entity is told apart only by which member is called, not by the arguments.
        /// Folder hooks still receive the Test, DesignStep, TestConfig and TestParam objects, so a
        /// folder rule can look at them, though nothing in the signature says they hold data.
        /// </summary>
        bool TestFolder_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        /// <summary>
        /// fieldName is a plain string with no enum behind it, so the compiler cannot check that a
        /// caller and an implementation spell a field the same way.
        /// </summary>
        void TestFolder_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName);

        void TestFolder_New(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool TestFolder_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool TestFolder_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        void TestFolder_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /* Telsatra.DesignStep Functions */
        void DesignStep_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// DesignStep hooks receive the TestFolder and Test objects as well as DesignStep_Fields,
        /// so a step-level rule can read those values from the arguments it already has.
        /// </summary>
        bool DesignStep_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        void DesignStep_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName);

        void DesignStep_New(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool DesignStep_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool DesignStep_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        void DesignStep_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /* ALM.TestConfiguration Functions */
        void TestConfiguration_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// The configuration hooks follow the same seven-member pattern. The fourth argument here
        /// is named TestConfig_Fields, while the member prefix is TestConfiguration, so callers
        /// must use the member names exactly as declared.
        /// </summary>
        bool TestConfiguration_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        void TestConfiguration_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName);

        void TestConfiguration_New(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool TestConfiguration_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool TestConfiguration_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        void TestConfiguration_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);
        /* Telsatra.TestParams Functions */
        void TestParams_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        /// <summary>
        /// The members use the plural TestParams while the argument is TestParam_Fields. Both are
        /// spelled as shown, and callers must match these exact names.
        /// </summary>
        bool TestParams_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        void TestParams_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, /* string */ string fieldName);

        void TestParams_New(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool TestParams_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        bool TestParams_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);

        void TestParams_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields);


        /// <summary>
        /// Besides the five objects this takes a string name and an isOpen flag and returns
        /// nothing. IEntTestSet also declares a DialogBox, with five parameters instead of seven,
        /// so a class implementing both interfaces gets two overloads that are told apart by
        /// argument count.
        /// </summary>
        void DialogBox(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, 
            object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, 
            object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields,
            
            /* string */ string name, bool isOpen);

        /// <summary>
        /// ActiveTreeSelection is typed as object, so its real type rests only on agreement between
        /// caller and implementer, and the signature does not exclude null. actionName is a free
        /// string, so an unknown action name compiles, and what comes back for it is up to each
        /// implementation.
        /// </summary>
        bool Test_ActionCanExecute(object /* Telsatra.AgiliProve.Data.Forms.TestFolder */ TestFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.Test */ Test_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.DesignStep */ DesignStep_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestConfiguration */ TestConfig_Fields,
            object /*Telsatra.AgiliProve.Data.Forms.TestParam*/ TestParam_Fields, 
            /*object*/ object ActiveTreeSelection,
            /* string */ string actionName);
    }
}
