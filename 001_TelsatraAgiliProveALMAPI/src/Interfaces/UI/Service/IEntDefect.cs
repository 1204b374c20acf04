/*
 * Defect hooks over a single untyped field object: move, field checks and changes, new, post
 * checks, after-post, a dialog hook, an action check and a delete check.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    public interface IEntDefect
    {
        void    Defect_MoveTo(Object Defect_Fields);
        bool    Defect_FieldCanChange(Object Defect_Fields, String fieldName, Object newValue);
        void    Defect_FieldChange(Object Defect_Fields, String fieldName);
        void    Defect_New(Object Defect_Fields);
        bool    Defect_CanPost(Object Defect_Fields);
        void    Defect_AfterPost(Object Defect_Fields);

        void    DialogBox(Object Defect_Fields, String name, bool isOpen);
        bool    Defect_ActionCanExecute(Object Defect_Fields, Object ActiveTreeSelection, String actionName);
        bool    Defect_CanDelete(Object Defect_Fields);

    }
}
