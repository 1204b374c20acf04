/*
 * Test run hooks at two levels, run and run step. Every method gets both untyped field objects,
 * run first, and each level has the same seven hooks. One dialog hook and one action check serve
 * both levels.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    public interface IEntRun
    {
        /// <summary>
        /// Run level: FieldCanChange, CanPost and CanDelete return bool, and only FieldCanChange
        /// receives the proposed newValue.
        /// </summary>
        void    Run_MoveTo(Object Run_Fields, Object RunStep_Fields);
        bool    Run_FieldCanChange(Object Run_Fields, Object RunStep_Fields, String fieldName, Object newValue);
        void    Run_FieldChange(Object Run_Fields, Object RunStep_Fields, String fieldName);
        void    Run_New(Object Run_Fields, Object RunStep_Fields);
        bool    Run_CanPost(Object Run_Fields, Object RunStep_Fields);
        bool    Run_CanDelete(Object Run_Fields, Object RunStep_Fields);
        void    Run_AfterPost(Object Run_Fields, Object RunStep_Fields);

        /// <summary>
        /// Step level, with the run's field object still passed first.
        /// </summary>
        void    RunStep_MoveTo(Object Run_Fields, Object RunStep_Fields);
        bool    RunStep_FieldCanChange(Object Run_Fields, Object RunStep_Fields, String fieldName, Object newValue);
        void    RunStep_FieldChange(Object Run_Fields, Object RunStep_Fields, String fieldName);
        void    RunStep_New(Object Run_Fields, Object RunStep_Fields);
        bool    RunStep_CanPost(Object Run_Fields, Object RunStep_Fields);
        bool    RunStep_CanDelete(Object Run_Fields, Object RunStep_Fields);
        void    RunStep_AfterPost(Object Run_Fields, Object RunStep_Fields);

        /// <summary>
        /// Shared dialog hook with name and isOpen; the action check below adds the tree selection
        /// and action name.
        /// </summary>
        void    DialogBox(Object Run_Fields, Object RunStep_Fields, String name, bool isOpen);
        bool    Run_ActionCanExecute(Object Run_Fields, Object RunStep_Fields, Object ActiveTreeSelection, String actionName);

    }
}
