/*
 * Presenter for a message box that shows a message and its details, with extra information the
 * user can reveal, hide and save to a text file. The constructor registers the presenter with the
 * view. ShowView resets to the hidden state, builds the text, and shows the toggle button only
 * when the model has extra information. Toggling flips DoShowAddlInfo, whose setter relabels the
 * button, and then rebuilds the contents.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Util;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using System;
using System.Linq;
using System.Text;

namespace Telsatra.AgiliProve.Core.API.Models.UI
{
    public class DetailsMessageBoxPresenter : IDetailsMessageBoxPresenter
    {
        public IDetailsMessageBoxView View { get; }
        public IDetailsMessageBoxModel Model { get; }
        public IFileSystemService FileSystemService { get; }
        public ISimpleUIService SimpleUIService { get; }
        /// <summary>
        /// Printed between the details and the extra information. Setting it to null or empty drops
        /// it together with its following newline.
        /// </summary>
        public string AddlInfoSeparator { get; set; } = "==========================";

        private bool doShowAddlInfo;
        public bool DoShowAddlInfo { get {
                return doShowAddlInfo;
            }
            // Each assignment also updates View.CurrentAddlInfoLabel, so the button shows the hide
            // label while the extra information is visible.
            set {
                doShowAddlInfo = value;
                this.View.CurrentAddlInfoLabel = DoShowAddlInfo ? this.View.HideAddlInfoLabel : this.View.ShowAddlInfoLabel;
            }
        }
        

        public DetailsMessageBoxPresenter(IDetailsMessageBoxView view, IDetailsMessageBoxModel model, IFileSystemService fileSystemService, ISimpleUIService simpleUIService)
        {
            View = view;
            Model = model;
            FileSystemService = fileSystemService;
            SimpleUIService = simpleUIService;

            // Gives the view a reference back to this presenter.
            this.View.Presenter = this;            
        }

        public void ShowView()
        {
            // Assigned through the property so that the button label is reset as well.
            DoShowAddlInfo = false;
            UpdateContents();
            View.ShowAddlInfoButton = !string.IsNullOrEmpty(Model.AddlInfo);
            this.View.ShowView();
        }

        /// <summary>
        /// For example, Message "Failed" and Details "Timeout" give "Failed", two newlines, then
        /// "Timeout". When the extra information is shown, this is followed by two newlines, the
        /// separator and a newline, and then the extra information.
        /// </summary>
        public void UpdateContents()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Model.Message);
            sb.Append(Environment.NewLine + Environment.NewLine);
            sb.Append(Model.Details);

            if (DoShowAddlInfo)
            {
                sb.Append(Environment.NewLine + Environment.NewLine);
                if (!string.IsNullOrEmpty(AddlInfoSeparator))
                {
                    sb.Append(AddlInfoSeparator);
                    sb.Append(Environment.NewLine);
                }
                sb.Append(Model.AddlInfo);
            }
            View.Contents = sb.ToString();
        }

        public void ToggleShowAddlInfo()
        {
            DoShowAddlInfo = !DoShowAddlInfo;
            UpdateContents();
        }

        public void SaveToFile()
        {
            // When extra information exists but is hidden, it is revealed first so the saved text
            // includes it. The view stays expanded afterwards.
            if (View.ShowAddlInfoButton && !DoShowAddlInfo) { ToggleShowAddlInfo(); }
            string filename = SimpleUIService.AskUserForSaveFileName(View.DefaultFileName, "Text Files (*.txt)|*.txt|All Files (*.*)|*.*");
            // A null or empty name means nothing is written.
            if (string.IsNullOrEmpty(filename)) { return; }

            try
            {
                FileSystemService.SaveFile(filename, View.Contents);
            }
            catch (Exception eX)
            {
                // Save errors are reported to the user instead of being rethrown.
                SimpleUIService.DisplayNotification("Error saving file: " + eX.Message, "Unable to Save File");
            }
        }
    }
}
