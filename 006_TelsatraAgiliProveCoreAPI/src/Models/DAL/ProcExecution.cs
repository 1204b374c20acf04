/*
 * Plain record of one procedure execution: who triggered it, its parameters and status, and when
 * it started and completed.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class ProcExecution : IProcExecution
    {
        public string ID { get; set; }
        public string SD_ID { get; set; }
        public string User { get; set; }
        public string Parameters { get; set; }
        public string AddlInfo { get; set; }
        public string Status { get; set; }
        public DateTime TriggerDate { get; set; }
        /// <summary>
        /// Non-nullable, so an unset completion date reads as DateTime.MinValue.
        /// </summary>
        public DateTime CompletionDate { get; set; }
    }
}
