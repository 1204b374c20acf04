using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// Class for retrieving and updating test data that AgiliProve will use.
    /// </summary>
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Gets a list of string information for the attachments of the specified entity type. 
        /// This is a | delimited format of attachment Name, File Type, and File Size in bytes.  '|' characters in the filename are encoded like %7C
        /// ex:
        /// NameA|BitmapImage|100
        /// NameB|XMLDocument|2500
        /// </summary>
        /// <returns>Returns a | delimited string of name type and file size information.  '|' characters in the filename are encoded.  This will return an empty string on 0 attachments</returns>
        public string GetAttachmentList(string entityType)
        {
            _logger.Trace($"{nameof(GetAttachmentList)}::entityType({entityType.LogParam()})");

            switch (entityType)
            {
                case "Test":
                    if (otaTest != null)
                    {
                        AttachmentFactory attachFactory = (AttachmentFactory)otaTest.Attachments;
                        return _almHelper.GetAttachmentList(attachFactory);
                    }
                    break;
                // The matched key is spelled "DesginStep", so callers must pass that exact string;
                // "DesignStep" falls through to the empty result.
                case "DesginStep":
                    if (otaDesignStep != null)
                    {
                        AttachmentFactory attachFactory = (AttachmentFactory)otaDesignStep.Attachments;
                        return _almHelper.GetAttachmentList(attachFactory);
                    }
                    break;
            }
            // An unknown entity type, or a matching type whose object is not loaded, gives an
            // empty string, the same result as zero attachments.
            return "";
        }

        /// <summary>
        /// Retrieves the ids for the tests called by the current test.
        /// </summary>
        /// <returns>List of test ids (as int) that are called by the current test</returns>
        public List<int> GetCalledTests()
        {
            _logger.Trace($"{nameof(GetCalledTests)}::");

            List<int> calledTestIds = new List<int>();

            // otaTest is read without a null check, so this needs a loaded test.
            DesignStepFactory otaDesStepFactory = (DesignStepFactory)otaTest.DesignStepFactory;
            List otaList = otaDesStepFactory.NewList("");
            // OTA lists are 1-based, so the index runs from 1 through Count inclusive.
            for (int i = 1; i <= otaList.Count; i++)
            {
                DesignStep otaDesStep = (DesignStep)otaList[i];
                Test linkTest = (Test)otaDesStep.LinkTest;
                // Only steps that call another test have a LinkTest; plain steps are skipped. A
                // test called from two steps appears twice in the result.
                if (linkTest != null)
                {
                    calledTestIds.Add(linkTest.ID);
                }
            }
            return calledTestIds;
        }

        /// <summary>
        /// Retrieves the number of steps for the test given by calledTestId.  This will add in all of the steps for the called tests recursively
        /// </summary>
        /// <returns>The integer count of the steps for the called test including all of their called tests</returns>
        public int GetCalledTestStepCount(int calledTestId)
        {
            _logger.Trace($"{nameof(GetCalledTestStepCount)}::calledTestId({calledTestId.LogParam()})");

            TestFactory otaTestFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            int numberOfSteps = 0;
            // The test is looked up by id through the connection's factory, so it need not be the
            // current test.
            Test currentTest = (Test)otaTestFactory[calledTestId];
            DesignStepFactory otaDesStepFactory = (DesignStepFactory)currentTest.DesignStepFactory;
            // The force_refresh filter re-reads the steps from the server instead of a cached
            // list, so counts reflect steps added since the test was first loaded.
            List otaList = otaDesStepFactory.NewList("[force_refresh]");
            foreach (DesignStep otaDesStep in otaList)
            {
                var linkTest = otaDesStep["DS_LINK_TEST"];
                // A step without a linked test is an ordinary step and counts as one.
                if (linkTest == null)
                {
                    numberOfSteps += 1;
                }
                else
                {
                    // DS_LINK_TEST holds the called test's id when the step is a call; it is
                    // parsed from its string form and counted through that test's own steps, so a
                    // step that calls a test with three plain steps adds 3, not 1.
                    int nextTestId = Int32.Parse(linkTest.ToString());
                    // A chain of tests calling each other with no end, such as A calling B and B
                    // calling A, recurses until the stack overflows, since no visited set is kept.
                    numberOfSteps += GetCalledTestStepCount(nextTestId);
                }
            }
            return numberOfSteps;
        }

        /// <summary>
        /// Retrieves the test ids of the tests that call the current test.
        /// </summary>
        /// <returns>List of test ids (as int) that call the current test</returns>
        public List<int> GetCallingTests()
        {
            _logger.Trace($"{nameof(GetCallingTests)}::");

            Command cmd = (Command)_almHelper.otaTDConn.Command;
            // The current test's id is inlined into the SQL text, giving the distinct ids of tests
            // whose steps link to it; a test that calls this one several times is listed once.
            cmd.CommandText = "SELECT DISTINCT(DS_TEST_ID) FROM DESSTEPS WHERE DS_LINK_TEST = " + GetEntityId("Test");
            List<int> testIds = new List<int>();
            Recordset recordSet;

            recordSet = (Recordset)cmd.Execute();
            // EOR turns true after the last row, so an empty result returns an empty list.
            while (!recordSet.EOR)
            {
                // Column 0 is DS_TEST_ID, read back as text and parsed to int.
                testIds.Add(Int32.Parse(recordSet.FieldValue[0].ToString()));
                recordSet.Next();
            }

            return testIds;
        }

        #region GetChildORStatements

        /// <summary>
        /// This will return key value pair dictionaries with the keys being the child folders fields and the values being the key value pairs of the field to value.
        /// </summary>
        /// <param name="fieldNames">The list of the fields we want to retrieve</param>
        /// <param name="depth">The depth the API will traverse. If this is set to 0, the API will traverse the entire test tree. 
        /// If the function should only be applied to the tests in the folder the depth should be set to 1.</param>
        /// <returns>The key value pair dictionaries from each of the child folders of the current folder, this will resturn child folder field keys mapped to the field name value pair 
        /// lists of each child folder as their values.</returns>
        /// <exception cref="System.ArgumentException">Will throw argument exception when folder is not the type of item passed in.</exception>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"{nameof(GetChildFolderFields)}::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            Dictionary<string, Dictionary<string, string>> testData = new Dictionary<string, Dictionary<string, string>>();
            // Both child-field readers need the current item to be a folder; otherwise they throw
            // instead of returning an empty dictionary.
            if (IsFolder())
            {
                // Depth 0 walks the whole tree below the folder, while 1 stays in the folder
                // itself.
                CollectChildFolderFieldValues(testData, otaTestFolder, fieldNames, depth);
                return testData;
            }
            else
            {
                throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
            }
        }

        /// <summary>
        /// This will return key value pair dictionaries with the keys being the child folders fields and the values being the key value pairs of the field to value.
        /// </summary>
        /// <param name="fieldNames">The list of the fields we want to retrieve</param>
        /// <param name="depth">The depth the API will traverse. If this is set to 0, the API will traverse the entire test tree. 
        /// If the function should only be applied to the tests in the folder the depth should be set to 1.</param>
        /// <returns>The key value pair dictionaries from each of the child folders of the current folder, this will resturn child folder field keys mapped to the field name value pair 
        /// lists of each test that exists in the child folder as their values.</returns>
        /// <exception cref="System.ArgumentException">Will throw argument exception when folder is not the type of item passed in.</exception>
        public Dictionary<string, Dictionary<string, string>> GetChildTestFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"{nameof(GetChildTestFields)}::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            Dictionary<string, Dictionary<string, string>> testData = new Dictionary<string, Dictionary<string, string>>();
            if (IsFolder())
            {
                // Keys are child folder fields and values are field-to-value maps for the tests
                // found in that folder.
                CollectChildTestValues(testData, otaTestFolder, fieldNames, depth);
                return testData;
            }
            else
            {
                throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
            }
        }

        #endregion GetChildORStatements
    }
}
