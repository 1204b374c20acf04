namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Cycle picker: the release tree with the cycles under each release; only cycles are picked,
    /// written "[id]Name" joined by ";" as cycle field values are.
    /// </summary>
    public class DlgReleaseCycleCombo : DlgReleaseCombo
    {
        public DlgReleaseCycleCombo() : base("Select Release Cycle")
        {
            _cycles = true;
        }
    }
}
