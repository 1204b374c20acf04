/*
 * Defines the error payload exchanged with the Excel add-in, an exception that carries it, and the
 * data shapes for an Excel import. ErrorModelException wraps an ErrorModel and takes its Message
 * as the exception message. ImportData holds the field labels that map names to Excel columns, the
 * row entities, and the attachments. Each ExcelBaseEntity records one sheet row, its field values,
 * and its analyze and import results. The enum properties are written to JSON as names rather than
 * numbers.
 */
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
	public class ErrorModel
	{
		public string Name { get; set; }
		public string Message { get; set; }
		public string Details { get; set; }
		public List<string> AdditionalMessages { get; set; }

		/// <summary>
		/// All parameters are optional, so a bare new ErrorModel() has empty strings and a null
		/// AdditionalMessages; a passed list is kept by reference.
		/// </summary>
		public ErrorModel(string name = "", string message = "", string details = "", List<string> additionalMessages = null)
		{
			Name = name;
			Message = message;
			Details = details;
			AdditionalMessages = additionalMessages;
		}

		public void AddMessage(string message)
		{
			// The list is created lazily on the first AddMessage, so a model built without
			// messages stays null until then.
			if (AdditionalMessages == null)
			{
				AdditionalMessages = new List<string>();
			}

			AdditionalMessages.Add(message);			
		}
	}

	[Serializable]
	public class ErrorModelException: Exception
	{
	    public ErrorModelException() { }
	    public ErrorModelException(string message) : base(message) { }
	    public ErrorModelException(string message, Exception inner) : base(message, inner) { }
	    protected ErrorModelException(
	        System.Runtime.Serialization.SerializationInfo info,
	        System.Runtime.Serialization.StreamingContext context)
	        : base(info, context) { }

	    /// <summary>
	    /// The base message comes from errorModel.Message, so passing a null model throws
	    /// NullReferenceException before ErrorModel is assigned.
	    /// </summary>
	    public ErrorModelException(ErrorModel errorModel): base(errorModel.Message)
	    {
		    ErrorModel = errorModel;
	    }

		public ErrorModel ErrorModel { get; set; }
	}

    public class ExcelAttachment
    {
        public string SourceFullPath { get; set; }
        public string FileName { get; set; }
        public string TempFile { get; set; }
    }

    public class ExcelBaseEntity
    {
        /// <summary>
        /// The converter writes the operation as "Create", "Update" or "Skip"; an entity whose
        /// operation is never set keeps Skip.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ImportOperation ImportOperation { get; set; } = ImportOperation.Skip;

        public string ExcelSheetName = "";
        public int ExcelRow;
        public string SystemId = "";
        public bool AnalyzeSuccess;
        public List<string> AnalyzeInfo = new List<string>();
        public bool ImportSuccess;
        public List<string> ImportInfo = new List<string>();
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public Dictionary<string, string> CoverageFields = new Dictionary<string, string>();
        public Dictionary<string, string> TRCFields = new Dictionary<string, string>();
        public List<string> AttachmentFiles = new List<string>();
        /// <summary>
        /// Sub-entities have the same shape, so an entity can form a tree with its own fields and
        /// results at every level.
        /// </summary>
        public List<ExcelBaseEntity> SubEntities = new List<ExcelBaseEntity>();
    }

    public class FieldLabel
    {
        public string Name { get; set; } = "";
        /// <summary>
        /// Column index used to locate this label's value in the sheet row.
        /// </summary>
        public int ExcelColumn { get; set; }
        public bool HtmlFormatting { get; set; }
    }

    /// <summary>
    /// The numeric values are Create=0, Update=1 and Skip=2; they only matter where no string
    /// converter is applied.
    /// </summary>
    public enum ImportOperation
    {
        Create,
        Update,
        Skip
    }

    public enum ImportType
    {
        Requirement,
        Test
    }

    public enum SelectionType
    {
        Sheet,
        Selection
    }

    public class ImportData
    {
        /// <summary>
        /// Type and SelectionType are also serialized as names, for example "Test" or "Selection".
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ImportType Type { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SelectionType SelectionType { get; set; }

        public List<FieldLabel> BaseFieldLabels = new List<FieldLabel>();
        public FieldLabel AttachmentLabel;
        public List<FieldLabel> CoverageFieldLabels = new List<FieldLabel>();
        public List<FieldLabel> TRCFieldLabels = new List<FieldLabel>();
        public List<FieldLabel> SubEntityFieldLabels = new List<FieldLabel>();
        public List<ExcelBaseEntity> Items = new List<ExcelBaseEntity>();
        public List<ExcelAttachment> Attachments = new List<ExcelAttachment>();
        public string DataHash { get; set; }
        /// <summary>
        /// Defaults to true, so it must be set to false explicitly to turn it off.
        /// </summary>
        public bool FixListCase { get; set; } = true;
    }


    public class PingResponse
    {
        public DateTime ServerTime { get; set; }
        public string ServerURL { get; set; }
        public String Key { get; set; }
        public string Version { get; set; }
        public int ExcelProtocolVersion { get; set; }
    }

}
