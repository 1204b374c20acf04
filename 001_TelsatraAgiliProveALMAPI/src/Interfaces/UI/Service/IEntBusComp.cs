/*
 * Declares the hook set for business components, which are handled at four levels: folder,
 * component, step and parameter. Every method receives the field objects of all four levels as
 * untyped Object, in the same order each time, so a hook at one level also gets its parents and
 * children. Each level has the same seven hooks, prefixed with the level name. The set ends with
 * one dialog hook and one action check that serve all levels.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    public interface IEntBusComp
    {
        /// <summary>
        /// Component level: MoveTo, FieldChange, New and AfterPost return nothing, while
        /// FieldCanChange, CanPost and CanDelete return a bool verdict.
        /// </summary>
        void    Component_MoveTo(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        /// <summary>
        /// FieldCanChange gets the proposed newValue alongside the field name. FieldChange below
        /// gets only the name, so it has no separate argument for the new value.
        /// </summary>
        bool    Component_FieldCanChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName, Object newValue);
        void    Component_FieldChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName);
        void    Component_New(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    Component_CanPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    Component_CanDelete(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        void    Component_AfterPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);

        /// <summary>
        /// Folder level, with the same seven hooks and the same argument order as the component
        /// level.
        /// </summary>
        void    ComponentFolder_MoveTo(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentFolder_FieldCanChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName, Object newValue);
        void    ComponentFolder_FieldChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName);
        void    ComponentFolder_New(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentFolder_CanPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentFolder_CanDelete(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        void    ComponentFolder_AfterPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);

        /// <summary>
        /// Step level; the folder and component objects still come first.
        /// </summary>
        void    ComponentStep_MoveTo(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentStep_FieldCanChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName, Object newValue);
        void    ComponentStep_FieldChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName);
        void    ComponentStep_New(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentStep_CanPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentStep_CanDelete(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        void    ComponentStep_AfterPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);

        /// <summary>
        /// Parameter level, whose fields are the last of the four arguments.
        /// </summary>
        void    ComponentParameter_MoveTo(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentParameter_FieldCanChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName, Object newValue);
        void    ComponentParameter_FieldChange(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String fieldName);
        void    ComponentParameter_New(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentParameter_CanPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        bool    ComponentParameter_CanDelete(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);
        void    ComponentParameter_AfterPost(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields);

        /// <summary>
        /// One dialog hook for every level, taking the dialog name and an isOpen flag besides the
        /// four field objects.
        /// </summary>
        void    DialogBox(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields, String name, bool isOpen);
        /// <summary>
        /// Action check that takes the current tree selection and the action name besides the four
        /// field objects, and returns a bool.
        /// </summary>
        bool    Component_ActionCanExecute(Object ComponentFolder_Fields, Object Component_Fields, Object ComponentStep_Fields, Object ComponentParameter_Fields,
                                            Object ActiveTreeSelection, String actionName);

    }
}
