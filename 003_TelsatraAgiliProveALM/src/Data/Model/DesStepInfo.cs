/*
 * Holds two step records: DesStepInfo describes a verification step as designed, and RunStepInfo
 * records one run of such a step for a test, linked back to it through DesStepId.
 */
using Telsatra.AgiliProve.ALM.Data.Enums;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.ALM.Data.Model
{
    [ExcludeFromCodeCoverage]
    public class DesStepInfo
    {
        public EnumStepVerificationType StepType { get; set; }
        public bool AllowSkip { get; set; } = true;
        public int RunStepCount { get; set; } = 1;
        public int Id { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            // StepCount is appended only for CallTest steps, e.g. "Type: CallTest -- Id: 5 --
            // AllowSkip: True -- StepCount: 1"; any other type ends after AllowSkip.
            return $"Type: {StepType} -- Id: {Id} -- AllowSkip: {AllowSkip}" + (StepType == EnumStepVerificationType.CallTest ? $" -- StepCount: {RunStepCount}" : "");
        }
    }
    [ExcludeFromCodeCoverage]
    public class RunStepInfo
    {
        /// <summary>Test ID</summary>
        public int TestId { get; set; }
        /// <summary>DesStepInfo ID</summary>
        public int DesStepId { get; set; }
        public int Order { get; set; }
        public string Status { get; set; }
    }
}
