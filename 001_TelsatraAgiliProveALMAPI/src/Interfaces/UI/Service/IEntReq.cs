/*
 * Requirement hooks, each taking one untyped field object, plus a dialog hook, an action check and
 * a delete check; the interface also carries IVirtualFieldSupport.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    public interface IEntReq : IVirtualFieldSupport
    {
        void    Req_MoveTo(Object Req_Fields);
        bool    Req_FieldCanChange(Object Req_Fields, String fieldName, Object newValue);
        void    Req_FieldChange(Object Req_Fields, String fieldName);
        void    Req_New(Object Req_Fields);
        bool    Req_CanPost(Object Req_Fields);
        void    Req_AfterPost(Object Req_Fields);

        void    DialogBox(Object Req_Fields, String name, bool isOpen);
        bool    Req_ActionCanExecute(Object Req_Fields, Object ActiveTreeSelection, String actionName);
        bool    Req_CanDelete(Object Req_Fields);
    }
}
