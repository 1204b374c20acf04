namespace Telsatra.AgiliProve.ALM.API.Const
{
    /// <summary>
    /// Ruleset entity type names, as the ruleset entities and their system entity supports name themselves.
    /// </summary>
    public static class RulesetEntityType
    {
        public const string Req = "Req";
        public const string Component = "Component";
        public const string Resource = "Resource";
        public const string Test = "Test";
        public const string TestSet = "TestSet";
        public const string Run = "Run";
        public const string Defect = "Defect";
    }

    /// <summary>
    /// Entity and sub-entity names that the ALM data layer takes in IsEntitySelected and Post.
    /// </summary>
    public static class SystemEntityType
    {
        public const string Component = "Component";
        public const string ComponentStep = "ComponentStep";
        public const string ComponentParam = "ComponentParam";
        public const string Test = "Test";
        public const string TestStep = "DesginStep";
        public const string TestParam = "TestParam";
        public const string TestConfiguration = "TestConfiguration";
        public const string TestSet = "TestSet";
        public const string TestSetTest = "TSTest";
        public const string Run = "Run";
        public const string Step = "Step";
    }
}
