using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;

namespace BravoTia.AgiliProve.ExcelAddin
{
    /// <summary>
    /// The add-in's start class, which the Office tools otherwise generate: the host creates it with
    /// its factory and application, then asks it for its ribbons.
    /// </summary>
    public partial class ThisAddIn
    {
        public ThisAddIn(ApplicationFactory factory, Excel.Application application)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            Application = application;
        }

        public Excel.Application Application { get; }

        public RibbonBase[] CreateRibbonObjects()
        {
            return new RibbonBase[] { new AgiliProveImporter() };
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn;
        internal static ApplicationFactory Factory;
        internal static ThisRibbonCollection Ribbons => new ThisRibbonCollection(Factory.GetRibbonFactory());
    }
}
