namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    /// <summary>
    /// Pairs an object with a short and a long description for display in lists.
    /// </summary>
    public class CShortDescLongDescObject
    {
        public object obj;
        public string shortDesc = "";
        public string longDesc = "";

        public CShortDescLongDescObject(string shortDesc, string longDesc, object obj)
        {
            this.shortDesc = shortDesc;
            this.longDesc = longDesc;
            this.obj = obj;
        }
        //Just make this appear normal in lists when the shortdesc is all we want to see
        public override string ToString()
        {
            // List controls show ToString, so only the short text appears.
            return this.shortDesc;
        }
    }
}
