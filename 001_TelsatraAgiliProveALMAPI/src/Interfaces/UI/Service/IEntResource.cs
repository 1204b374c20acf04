/*
 * Resource hooks at two levels, folder and resource, and the interface also carries
 * IVirtualFieldSupport. Every method receives both field objects as untyped Object, folder first,
 * so a resource hook also sees its folder. Both levels have the same seven hooks, and one dialog
 * hook and one action check serve both.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    public interface IEntResource : IVirtualFieldSupport
    {
        /// <summary>
        /// Resource level: the bool hooks (FieldCanChange, CanPost, CanDelete) return a verdict,
        /// and only FieldCanChange gets the proposed newValue.
        /// </summary>
        void    Resource_MoveTo(Object ResourceFolder_Fields, Object Resource_Fields);
        bool    Resource_FieldCanChange(Object ResourceFolder_Fields, Object Resource_Fields, String fieldName, Object newValue);
        void    Resource_FieldChange(Object ResourceFolder_Fields, Object Resource_Fields, String fieldName);
        void    Resource_New(Object ResourceFolder_Fields, Object Resource_Fields);
        bool    Resource_CanPost(Object ResourceFolder_Fields, Object Resource_Fields);
        bool    Resource_CanDelete(Object ResourceFolder_Fields, Object Resource_Fields);
        void    Resource_AfterPost(Object ResourceFolder_Fields, Object Resource_Fields);

        /// <summary>
        /// Folder level, with the same hooks and argument order as the resource level.
        /// </summary>
        void    ResourceFolder_MoveTo(Object ResourceFolder_Fields, Object Resource_Fields);
        bool    ResourceFolder_FieldCanChange(Object ResourceFolder_Fields, Object Resource_Fields, String fieldName, Object newValue);
        void    ResourceFolder_FieldChange(Object ResourceFolder_Fields, Object Resource_Fields, String fieldName);
        void    ResourceFolder_New(Object ResourceFolder_Fields, Object Resource_Fields);
        bool    ResourceFolder_CanPost(Object ResourceFolder_Fields, Object Resource_Fields);
        bool    ResourceFolder_CanDelete(Object ResourceFolder_Fields, Object Resource_Fields);
        void    ResourceFolder_AfterPost(Object ResourceFolder_Fields, Object Resource_Fields);

        /// <summary>
        /// Shared by both levels; it takes the dialog name and an isOpen flag, while the action
        /// check takes the tree selection and action name.
        /// </summary>
        void    DialogBox(Object ResourceFolder_Fields, Object Resource_Fields, String name, bool isOpen);
        bool    Resource_ActionCanExecute(Object ResourceFolder_Fields, Object Resource_Fields, Object ActiveTreeSelection, String actionName);
    }
}
