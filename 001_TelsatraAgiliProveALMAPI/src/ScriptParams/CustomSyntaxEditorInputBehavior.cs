/*
 * Adds Ctrl+Space handling to a syntax editor. The words just before the caret decide what opens:
 * an opening parenthesis fills and shows the overload list through IntelliHelper, and anything
 * else prepares completion data and runs code completion. Every other key goes to the base
 * behavior. EditorWordHelper supplies those words by stepping a copy of the caret backward one
 * word at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CSharp.RuntimeBinder;
using System.Dynamic;
using Telerik.WinForms.Controls.SyntaxEditor.UI;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public class CustomSyntaxEditorInputBehavior: Telerik.WinForms.SyntaxEditor.SyntaxEditorInputBehavior
    {
        public IntelliHelper _IntelliHelper;

        public CustomSyntaxEditorInputBehavior(Telerik.WinControls.UI.RadSyntaxEditorElement editor): base(editor)
        {
            _IntelliHelper = IntelliHelper.CreateWithResource();
        }

        public override void ProcessKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && e.Control)
            {
                // Words come back nearest first, so words[0] is the text between the caret and the
                // start of the word before it, and words[1] is the span before that.
                var words = EditorWordHelper.GetWords(this.SyntaxEditor, 2);
                string objectStr = "";
                string dots = "";
                if (words[0] == ".")
                {
                    objectStr = words[1];
                } else if (words[0].Equals("("))
                {
                    // When a call is being typed, four words are read instead of two and passed
                    // whole to OverloadInfo. The early return keeps the completion list from also
                    // opening.
                    words = EditorWordHelper.GetWords(this.SyntaxEditor, 4);
                    this.SyntaxEditor.IntelliPrompts.OverloadListWindow.Presenter.OverloadListItems = _IntelliHelper.OverloadInfo(words);
                    this.SyntaxEditor.IntelliPrompts.OverloadListWindow.Show();
                    return;
                } else
                {
                    // With neither a dot nor a parenthesis at the caret, the last word itself is
                    // used as the object text and "." is passed as the extra argument.
                    dots = ".";
                    objectStr = words[0];
                }

                this.SyntaxEditor.IntelliPrompts.CompletionListWindow.Height = 200;
                _IntelliHelper.CompletionInfo(this.SyntaxEditor, objectStr, dots);
                this.PerformCodeCompletion(e);
            } else
            {
                base.ProcessKeyDown(e);
            }
        }
    }

    public static class EditorWordHelper
    {
        /// <summary>
        /// Returns exactly count strings, nearest to the caret first. Only a copy of the caret
        /// position is moved, so the user's caret stays where it is.
        /// </summary>
        public static List<string> GetWords(Telerik.WinControls.UI.RadSyntaxEditorElement syntaxEditor, int count)
        {
            List<string> words = new List<string>();
            var endPosition = new CaretPosition(syntaxEditor.CaretPosition);
            while (count > 0)
            {
                // Snapshots the current end before it steps back, so each pass reads exactly one
                // word span.
                var startPosition = new CaretPosition(endPosition);
                endPosition.MoveToPreviousWord();
                var text = syntaxEditor.GetText(endPosition, startPosition);
                words.Add(text);
                count--;
            }
            return words;
        }
    }
}
