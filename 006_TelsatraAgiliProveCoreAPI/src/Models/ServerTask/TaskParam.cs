/*
 * One named task parameter with a type string, extra info, a label, its current value, and
 * optional UI info.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.ServerTask;
using System;

namespace Telsatra.AgiliProve.Core.API.Models.ServerTask
{
    public class TaskParam
    {
        public string Type { get; set; }
        public string AddlInfo { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public IParamUIInfo UIInfo { get; set; }

        /// <summary>
        /// Sets every property except AddlInfo, which stays null.
        /// </summary>
        public static TaskParam GetNewParam(string taskParamType, string name, string label, string value, IParamUIInfo paramUIInfo)
        {
            return new TaskParam() { Type = taskParamType, Name = name, Label = label, Value = value, UIInfo = paramUIInfo };
        }
    }

}
