/*
 * Declares the test-lab counterpart of the test-plan hooks: seven hooks each for TestSet,
 * TestLabFolder and TSTest, two TestSet checks that receive ids, a DialogBox member and a TestSet
 * action check. Every member gets the same three field objects, TestLabFolder, TestSet and TSTest
 * in that order, typed as object so each implementation casts what it needs. The bool members
 * return a decision to the caller, and the void members return nothing.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    /// <summary>
    /// DialogBox is the only member name this interface shares with IEntTestPlan, and its parameter
    /// count differs there. One class can therefore implement both interfaces without a signature
    /// clash.
    /// </summary>
    public interface IEntTestSet
    {
        /// <summary>
        /// The argument order here is TestLabFolder, TestSet, TSTest. Since all three are object, a
        /// call that swaps them still compiles.
        /// </summary>
        void TestSet_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        /// <summary>
        /// This check gets the proposed value and returns the verdict, while TestSet_FieldChange
        /// just below receives only the field name.
        /// </summary>
        bool TestSet_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        void TestSet_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string fieldName);

        void TestSet_New(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        bool TestSet_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        bool TestSet_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        void TestSet_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);


        /// <summary>
        /// Unlike the Test-level add/remove checks in IEntTestPlan, this check and the next receive
        /// ids, as one string each. The signature does not define how several ids within that
        /// string are separated, so caller and implementation must agree on the format.
        /// </summary>
        bool TestSet_CanAddTests(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string TestIds);

        /// <summary>
        /// The remove check takes a parameter named TSTestIds while the add check takes TestIds, so
        /// the two are keyed by differently named id strings.
        /// </summary>
        bool TestSet_CanRemoveTests(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string TSTestIds);


        /* Telsatra.TestLabFolder Functions */
        void TestLabFolder_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        /// <summary>
        /// The TestLabFolder block mirrors the TestSet hooks with identical parameters, so the
        /// entity is known only from which member is called.
        /// </summary>
        bool TestLabFolder_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        void TestLabFolder_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string fieldName);

        void TestLabFolder_New(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        bool TestLabFolder_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        bool TestLabFolder_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        void TestLabFolder_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        /* Telsatra.TSTest Functions */
        void TSTest_MoveTo(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        /// <summary>
        /// TSTest hooks also get the TestLabFolder and TestSet objects, so a rule for one TSTest
        /// can read the set and folder objects passed alongside it.
        /// </summary>
        bool TSTest_FieldCanChange(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string fieldName, object /* NewValue */ newValue);

        void TSTest_FieldChange(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, /* string */ string fieldName);

        void TSTest_New(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        bool TSTest_CanPost(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        bool TSTest_CanDelete(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        void TSTest_AfterPost(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields);

        /// <summary>
        /// This has name and isOpen like IEntTestPlan's DialogBox but carries only the three
        /// test-lab field objects.
        /// </summary>
        void DialogBox(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, 
            object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
            object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, 
            
            /* string */ string name, bool isOpen);
        

        /// <summary>
        /// ActiveTreeSelection and actionName are typed only as object and string, so any action
        /// name compiles, and what an unrecognised name returns is left to each implementation.
        /// </summary>
        bool TestSet_ActionCanExecute(object /* Telsatra.AgiliProve.Data.Forms.TestLabFolder */ TestLabFolder_Fields, object /* Telsatra.AgiliProve.Data.Forms.TestSet */ TestSet_Fields,
           object /* Telsatra.AgiliProve.Data.Forms.TSTest */ TSTest_Fields, 
            /* object */ object ActiveTreeSelection,
            /* string */ string actionName);

    }
}
