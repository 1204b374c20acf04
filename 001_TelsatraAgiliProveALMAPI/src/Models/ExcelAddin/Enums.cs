 
/*
 * Three enums naming import kinds, import operations, and whether a sheet or a selection is used.
 */
namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin 
{ 
    public enum ImportType 
    { 
        Requirement, 
        Test, 
    } 
 
    public enum ImportOperation 
    { 
        Create, 
        Update, 
        Skip, 
    } 

    public enum SelectionType
    {
        Sheet,
        Selection,
    }
}
