/*
 * Holds shared string keys: two list tags and the names of the task parameter types. It also has
 * two static settable values, an alternate listener flag and a port, that any code can read or
 * change at run time.
 */
using Newtonsoft.Json;
using System;

namespace Telsatra.AgiliProve.Core.API
{
    public static class Constants
    {
        public const string TAG_LIST_GROUPS = "Groups";

        public const string TAG_LIST_PERMISSIONS = "Permissions";

        public const string TASK_PARAM_TYPE_LabelOnly = "LabelOnly";
        public const string TASK_PARAM_TYPE_Text = "Text";
        public const string TASK_PARAM_TYPE_Password = "Password";
        public const string TASK_PARAM_TYPE_Number = "Number";
        public const string TASK_PARAM_TYPE_Boolean = "Boolean";
        public const string TASK_PARAM_TYPE_Combo = "Combo";
        public const string TASK_PARAM_TYPE_File = "File";

        public static Boolean AltListener { get; set; }
        public static int AltListenPort { get; set; }

    }
}
