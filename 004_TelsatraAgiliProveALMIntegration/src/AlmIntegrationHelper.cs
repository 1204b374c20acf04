/*
 * Reads and writes fields of an ALM field collection for a ruleset entity, and shows error
 * dialogs. UpdateUI_FieldsCollection walks the collection and sets each field's IsVisible and
 * IsReadOnly flags from the entity's field mapping. The getter and setter helpers reach fields
 * through dynamic calls, then read or write their properties by reflection through
 * GetPropertyValue and SetPropertyValue. The Get helpers turn any failure into the caller's
 * default value, while the Set helpers let failures propagate. Every method writes a trace log
 * line before doing anything else.
 */
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using System;
using log4net;
using Telsatra.Analyzer.Log;
using System.Linq;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    [AnalyzeLogging]
    public static class AlmIntegrationHelper
    {
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static void HandleException(Exception ex, string title, string message)
        {
            _logger.Trace($"HandleException::ex({ex.LogParam()})  title({title.LogParam()})  message({message.LogParam()})");
            // The dialog gets a short summary in the form "TypeName :: Message", and the full
            // ex.ToString() text, including the stack trace, as its details.
            DetailsMessageBox.Show(title, message, $"{ex.GetType().Name} :: {ex.Message}", ex.ToString(), DetailsMessageBoxStyle.Error);
        }

        public static void HandleUIActionResponseException(UIActionResponseException ex)
        {
            _logger.Trace($"HandleUIActionResponseException::ex({ex.LogParam()})");
            // Responses with Complete status produce no dialog; any other status shows the
            // response itself.
            if (ex.UIActionResponse.Status != UIActionResponseType.Complete)
            {
                DetailsMessageBox.Show(ex.UIActionResponse);
            }
        }

        public static void UpdateUI_FieldsCollection(AbstractRulesetEntity rulesetEntity, dynamic fields, string[] addlHideFields = null)
        {
            _logger.Trace($"UpdateUI_FieldsCollection::rulesetEntity({rulesetEntity.LogParam()})  fields(fields-dynamic)  addlHideFields({addlHideFields.LogParam()})");

            // A null collection leaves nothing to update, so the method returns without logging
            // anything further.
            if (fields == null) return;

            // The entity-level editable flag is passed into each mapped field's isEditable check,
            // and is used directly as the read-only basis for unmapped fields.
            bool isUI_Editable = rulesetEntity.FieldMapping.isEditable();

            int count;
            // If the dynamic object has no Count member, the binding throws and the method returns
            // silently with no field changed.
            try
            {
                count = fields.Count;
            }
            catch
            {
                return;
            }

            // These eight system field names keep their current visibility and read-only state.
            // Their name, label and IsVisible are still read before the skip check, so they must
            // expose those properties too.
            var skipFields = new System.Collections.Generic.List<string>
            {
                "TP_IS_MAPPED"
              , "TP_VTS"
              , "TP_ORDER"
              , "TP_ID"
              , "TP_REF_COUNT"
              , "TP_TEST_ID"
              , "TP_VC_USER_NAME"
              , "TP_VER_STAMP"
            };

            // Note: FieldsCollection in ALM is 1-Based
            //
            for (int idx = 1; idx <= count; idx++)
            {
                // ALM indexes fields from 1, so idx runs from 1 through count inclusive.
                var field      = fields.FieldById(idx);
                string almName = GetPropertyValue(field, "FieldName").ToString();
                string label   = GetPropertyValue(field, "FieldLabel").ToString();
                // bool.Parse accepts only "True" or "False" text, ignoring case. Any other value
                // throws out of the method, because the loop has no catch.
                bool isVisible = bool.Parse(GetPropertyValue(field, "IsVisible").ToString());

                if (skipFields.Contains(almName))
                {
                    continue;
                }

                // Read-only is cleared before any visibility write and set again at the end of
                // both branches, so it is false while IsVisible is changed.
                SetPropertyValue(field, "IsReadOnly", false);

                IField tmField = null;

                if (rulesetEntity.FieldMapping.Fields.TryGetValue(almName, out tmField))
                {
                    // A field is force-hidden when either its ALM name or its label appears in
                    // addlHideFields. Fields that are already hidden stay untouched.
                    if (addlHideFields != null && (addlHideFields.Contains(almName) || addlHideFields.Contains(label)))
                    {
                        //	If the field needs to be forced hidden, but the field is visible in ALM
                        //	Update the field IsVisible to be invisible
                        //
                        if (isVisible)
                        {
                            SetPropertyValue(field, "IsVisible", false);
                        }
                    }
                    else
                    {
                        // Despite its name, IsEditable holds the mapped field's visibility. It is
                        // written only when it differs from ALM; for example, ALM visible and
                        // mapping not visible sets IsVisible to false.
                        bool IsEditable = tmField.isVisible();
                        //	This controls visibility in ALM Client
                        if (isVisible != IsEditable)
                        {
                            SetPropertyValue(field, "IsVisible", IsEditable);
                        }
                    }

                    // A mapped field's final read-only state is the inverse of its own
                    // editability, given the entity flag.
                    SetPropertyValue(field, "IsReadOnly", !tmField.isEditable(isUI_Editable));
                }
                else
                {
                    //	Field is NOT controlled by the Analyzer, use the ruleset Analyzer Editable Flag
                    if (addlHideFields != null && (addlHideFields.Contains(almName) || addlHideFields.Contains(label)))
                    {
                        // If the field needs to be forced hidden.
                        if (isVisible)
                        {
                            SetPropertyValue(field, "IsVisible", false);
                        }
                    }
                    else
                    {
                        //	This controls visibility in ALM Client
                        if (!isVisible)
                        {
                            //	Components keep their own visibility, only show the field for other entity types
                            if (rulesetEntity.RulesetEntityType != "Component")
                            {
                                SetPropertyValue(field, "IsVisible", true);
                            }
                        }
                    }

                    // An unmapped field is read-only exactly when the entity flag is false.
                    SetPropertyValue(field, "IsReadOnly", !isUI_Editable);
                }
            }
        }

        #region GetCollectionFieldValue
        /// <summary>
        /// Failures such as a missing field, a missing Value property or a null value all return
        /// defaultValue instead of throwing. For example, an unknown fieldName with defaultValue ""
        /// yields "".
        /// </summary>
        public static string GetCollectionFieldValue(dynamic FieldsColletion, string fieldName, string defaultValue)
        {
            _logger.Trace($"GetCollectionFieldValue::FieldsColletion(FieldsColletion-dynamic)  fieldName({fieldName.LogParam()})  defaultValue({defaultValue.LogParam()})");

            //	Method created to both 
            //	(a) Make GetCollectionFieldValue Consistent
            //	(b) Provide a default value when NULL
            try
            {
                // The collection object is invoked directly with the field name rather than
                // through its Field method.
                dynamic field     = FieldsColletion(fieldName);
                object fieldValue = GetPropertyValue(field, "Value");

                if (fieldValue == null)
                {
                    return defaultValue;
                }

                return fieldValue.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }
        #endregion

        #region SetCollectionFieldValue
        /// <summary>
        /// Unlike the getter, this method has no catch, so a missing field or a failed write
        /// reaches the caller.
        /// </summary>
        public static void SetCollectionFieldValue(dynamic FieldsCollection, string almFieldName, string value)
        {
            _logger.Trace($"SetCollectionFieldValue::FieldsCollection(FieldsCollection-dynamic)  almFieldName({almFieldName.LogParam()})  value({value.LogParam()})");

            dynamic field = FieldsCollection(almFieldName);
            SetPropertyValue(field, "Value", value);
        }
        #endregion

        #region Reflection Interface
        /// <summary>
        /// Looks up a public property on the object's runtime type. If no such property exists, p
        /// is null and the call throws; the Get helpers catch that and return their default.
        /// </summary>
        public static object GetPropertyValue(object field, string propertyName)
        {
            _logger.Trace($"GetPropertyValue::field({field.LogParam()})  propertyName({propertyName.LogParam()})");

            PropertyInfo p = field.GetType().GetProperty(propertyName);
            return (System.Object)p.GetValue(field, null);
        }

        /// <summary>
        /// Writes through reflection with no conversion, so value must fit the property's type or
        /// SetValue throws.
        /// </summary>
        public static void SetPropertyValue(object field, string propertyName, object value)
        {
            _logger.Trace($"SetPropertyValue::field({field.LogParam()})  propertyName({propertyName.LogParam()})  value({value.LogParam()})");

            PropertyInfo p = field.GetType().GetProperty(propertyName);
            p.SetValue(field, value);
        }

        /// <summary>
        /// Reaches the field through the collection's Field method, then reads any named property,
        /// falling back to defaultValue on null or on any exception.
        /// </summary>
        public static string GetCollectionFieldPropertyValue(dynamic FieldsCollection, string fieldName, string propertyName, string defaultValue)
        {
            _logger.Trace($"GetCollectionFieldPropertyValue::FieldsCollection(FieldsCollection-dynamic)  fieldName({fieldName.LogParam()})  propertyName({propertyName.LogParam()})  defaultValue({defaultValue.LogParam()})");

            try
            {
                dynamic field     = FieldsCollection.Field(fieldName);
                object FieldValue = GetPropertyValue(field, propertyName);

                if (FieldValue == null)
                {
                    return defaultValue;
                }

                return FieldValue.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Any property can be written this way, and errors propagate just as in
        /// SetCollectionFieldValue.
        /// </summary>
        public static void SetCollectionFieldPropertyValue(dynamic FieldsCollection, string almFieldName, string propertyName, object value)
        {
            _logger.Trace($"SetCollectionFieldPropertyValue::FieldsCollection(FieldsCollection-dynamic)  almFieldName({almFieldName.LogParam()})  propertyName({propertyName.LogParam()})  value({value.LogParam()})");

            dynamic field = FieldsCollection.Field(almFieldName);

            SetPropertyValue(field, propertyName, value);
        }
        #endregion
    }
}
