using System;
using System.Diagnostics;
using System.Linq;

using Microsoft.Win32.SafeHandles;

using Mercury.TD.Client.Ota.QC9;

using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Factories;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Models;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	//*****************************************************************************************	
	/// <summary>	
	/// AlmTestSetData module. Implementation file.
	/// </summary>
	//*****************************************************************************************	
	[AnalyzeLogging]
	public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {

		#region PRIVATE PROPERTIES
		private bool Stash_isNewTestLabFolder;
		private bool Stash_isNewTestSet;
		private bool Stash_isNewTSTest;
		private TestLabFolder Stash_otaTestLabFolder;

		private AlmHelperCOM _almHelper = null;

		private IRulesetContext _rulesetContext = null;
		private IRulesetEntity testSetRulesetEntity = null;

		///<summary> Hold an ALM Test Lab Folder Item          </summary>	
		private TestLabFolder otaTestLabFolder = null;
		///<summary> Flag that is set to true for the new item </summary>	
		private bool isNewTestLabFolder = false;

		///<summary> Hold an ALM Test Set Item                 </summary>	
		private TestSet otaTestSet = null;
		///<summary> Flag that is set to true for the new item </summary>	
		private bool isNewTestSet = false;

		///<summary> Hold an ALM Test Set Test Item            </summary>		
		private TSTest otaTSTest = null;
		///<summary> Flag that is set to true for the new item </summary>	
		private bool isNewTSTest = false;

		private IModelFactory<Telsatra.AgiliProve.ALM.API.Interfaces.ITestSetTreeItems> testSetTreeItemFactory = null;
		private IModelFactory<Telsatra.AgiliProve.ALM.API.Interfaces.IALMSchemaField> schemaFieldFactory = null;
		private IModelFactory<Telsatra.AgiliProve.ALM.API.Interfaces.ITestSetEntity> testSetEntityFactory = null;
		private IModelFactory<Telsatra.AgiliProve.ALM.API.Interfaces.IEntityField> entityFieldFactory = null;
		private IModelFactory<Telsatra.AgiliProve.ALM.API.Interfaces.ITestLabFolderItem> testLabFolderItemFactory = null;

		private TestSet Stash_otaTestSet = null;
		private TSTest Stash_otaTSTest = null;
		#endregion


		#region GET_SET PROPERTIES
		/// <summary>
		/// Request interface for ALM TestSet Business Layer from the business layer factory
		/// </summary>
		//*************
		public IRulesetContext RulesetContext
		{
			get => _rulesetContext;
			set { 
				_rulesetContext = value;
				// Setting the context also caches the "TestSet" rule set entity, so the context
				// must not be null here.
				testSetRulesetEntity = value.GetRulesetEntity( "TestSet" );			
			}
		}	
		
		public TestLabFolder GetOtaTestSetFolder()
		{
			_logger.Trace( "GetOtaTestSetFolder::" );
			return this.otaTestLabFolder;
		}

		//*******************************************************************************************
		/// <summary>
		/// Get an OTA TestSet Object regardless if it was retrieved or created.
		/// 
		/// ** PLEASE NOTE!!! This is a SPECIAL CASE where to return a NULL value does not mean ERROR returning NULL is a part of this
		///						functionality.
		/// </summary>
		//***********************************************************************************************
		public TestSet GetOtaTestSet()
		{
			_logger.Trace( "GetOtaTestSet::" );

			return this.otaTestSet;
		}

		//***************************************************************
		/// <summary>
		/// Check if the TestSet item exists or not 
		/// </summary>
		//***********************************************************
		public bool IsTestSetSelected()
		{
			_logger.Trace( "IsTestSetSelected::" );
			// A test set counts as selected only while an OTA item is held; a new test set that
			// has not been created yet reports false.
			return ( this.otaTestSet == null ? false : true );
		}

		//***********************************************************
		/// <summary>
		/// Get an OTA TSTest Object regardless if it was retrieved or created.
		/// 
		/// ** PLEASE NOTE!!! This is a SPECIAL CASE where to return a NULL value does not mean ERROR returning NULL is a part of this
		///						functionality.
		/// </summary>
		//***********************************************************
		public TSTest GetOtaTSTest()
		{
			_logger.Trace( "GetOtaTSTest::" );
			return this.otaTSTest;
		}

		public IVirtualFieldSupport VirtualFieldSupport { get; set; } = null;

		/// <summary>
		/// Fixed entity type name; it matches the key used to fetch the rule set entity when
		/// RulesetContext is set.
		/// </summary>
		public string EntityType => "TestSet";

		#endregion



		#region PUBLIC METHODS
		//*******************************************************************************************************
		/// <summary>
		/// Constructor.
		/// </summary>
		//************************************************************************************************* 			
		public AlmTestSetData(AlmHelperCOM almHelper)
		{
			_logger.Trace( "<constructor>AlmTestSetData::almHelper(" + _logger.LogParam(almHelper) + ")" );
			this._almHelper = almHelper;

			// Each factory builds the concrete model type behind its interface, so callers receive
			// model objects without naming the concrete classes.
			this.testSetTreeItemFactory = new ModelFactory<Telsatra.AgiliProve.ALM.API.Models.TestSetTreeItems>();
			this.schemaFieldFactory = new ModelFactory<Telsatra.AgiliProve.ALM.API.Models.ALMSchemaField>();
			this.testSetEntityFactory = new ModelFactory<Telsatra.AgiliProve.ALM.API.Models.TestSetEntity>();
			this.entityFieldFactory = new ModelFactory<Telsatra.AgiliProve.ALM.API.Models.EntityField>();
			this.testLabFolderItemFactory = new ModelFactory<Telsatra.AgiliProve.ALM.API.Models.TestLabFolderItem>();
		}
	
		//**********************************************************************************************
		/// <summary>
		/// Check if an testSet with the specific ID exists
		/// </summary>
		//***********************************************************************************   	
		public bool AlmEntityExists(string id)
		{
			_logger.Trace( "AlmEntityExists::id(" + _logger.LogParam(id) + ")" );
			TestSetFactory testSetFactory = (TestSetFactory)this._almHelper.otaTDConn.TestSetFactory;
			// The ID must parse as a long; a null, empty or non-numeric ID throws here, outside
			// the try, instead of returning false.
			TestSet otaTestSet = (TestSet)testSetFactory[long.Parse(id)];

			// A factory lookup by ID does not by itself prove the test set exists; reading Name
			// forces access to the item, and any failure there is treated as "does not exist".
			bool result = true;
            try
            {
				var otaTestSetName = otaTestSet.Name;
			}
			catch 
			{
				result = false;
			}

			return result;
		}
		
		//***********************************************************************************************
		/// <summary>
		/// Handle ALM Test Set Setup for an existing/new Test Set.
		/// </summary>
		//******************************************************************************************************
		public void AlmSetup(string testSetId, bool doRefresh = false)
		{
			_logger.Trace( "AlmSetup::testSetId(" + _logger.LogParam(testSetId) + ")  doRefresh(" + _logger.LogParam(doRefresh) + ")" );

			// A null or empty ID means a new test set is about to be created, so nothing is held
			// and GetOtaTestSet returns null until one is.
			if (String.IsNullOrEmpty(testSetId) == true)
			{
				this.isNewTestSet = true;
				this.otaTestSet = null;
			}
			else
			{
				this.isNewTestSet = false;

				// Reuses the held test set when its ID already matches, so only a changed ID costs
				// a factory lookup; with doRefresh the held item is still reloaded.
				bool sameOtaTestSet = (this.otaTestSet == null ? false : this.otaTestSet.ID.ToString().Equals(testSetId) );	
				if( !sameOtaTestSet )
				{
					TestSetFactory testSetFactory = (TestSetFactory)this._almHelper.otaTDConn.TestSetFactory;
					this.otaTestSet = (TestSet)testSetFactory[testSetId];
				}
				// Refresh reloads the item from the server so field values read afterwards reflect
				// changes made by other clients.
				if( doRefresh) otaTestSet.Refresh(); 
			}			
		}	
	
		//***************************************************************************************************
		/// <summary>
		/// Handle ALM Test Lab Setup for an existing/new item.  (Test Lab Setup)
		/// </summary>
		//**********************************************************************************************************
		public void AlmTestLabFolderSetup(string testLabFolderId, bool doRefresh = false)
		{
			_logger.Trace( "AlmTestLabFolderSetup::testLabFolderId(" + _logger.LogParam(testLabFolderId) + ")  doRefresh(" + _logger.LogParam(doRefresh) + ")" );

			// Changing the folder always clears the held test set and test, and their new-item
			// flags, so a later AlmSetup or test lookup cannot pair them with a folder they do not
			// belong to.
			try
			{
				// If I changing folders, behind the curtains I must to reset test set and test, 
				//	since I can not have test set and test in different paths.  
				otaTestSet = null;
				otaTSTest = null;
				isNewTestSet = false;
				isNewTSTest = false;

				// A null or empty ID marks a new folder; only the folder is cleared, since the
				// test set and test were already cleared above.
				if (String.IsNullOrEmpty(testLabFolderId) == true)
				{
					this.isNewTestLabFolder = true;
					this.otaTestLabFolder = null;
				}
				else
				{
					this.isNewTestLabFolder = false;
					TestLabFolderFactory testLabFolderFactory = (TestLabFolderFactory)this._almHelper.otaTDConn.TestLabFolderFactory;
					this.otaTestLabFolder = (TestLabFolder)testLabFolderFactory[testLabFolderId];
					// With doRefresh the folder is reloaded from the server after the lookup.
					if( doRefresh) otaTestLabFolder.Refresh(); 
				}
			}
			catch (UIActionResponseException)
			{
				throw;
			}
		}	

		#endregion
	}
		
}
