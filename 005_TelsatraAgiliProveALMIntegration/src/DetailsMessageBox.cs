/*
 * Opens a modal details dialog by wiring a model, a form view, and file and UI services into a
 * presenter, which then shows the view. The first Show maps an action response onto the second.
 * The second does the wiring and sets style-specific button labels and a default save file name
 * before display.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.API.Interfaces.Util;
using Telsatra.AgiliProve.Core.API.Models.UI;
using Telsatra.AgiliProve.Core.API.Models.Util;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    public static class DetailsMessageBox
    {
        public static void Show(IUIActionResponse uiActionResponse)
        {
            // Error style is kept only for UnhandledException; every other status, failures
            // included, is shown with the Info labels.
            var style = DetailsMessageBoxStyle.Error;
            if (uiActionResponse.Status != UIActionResponseType.UnhandledException)
                style = DetailsMessageBoxStyle.Info;

            // ErrorMessage and ErrorDetails fill the message and details even for Info responses.
            Show(title: uiActionResponse.Name,
                 message: uiActionResponse.ErrorMessage,
                 details: uiActionResponse.ErrorDetails,
                 addlInfo: uiActionResponse.AddlInfo,
                 style: style);
        }

        public static void Show(string title, string message, string details, string addlInfo,
            DetailsMessageBoxStyle style)
        {
            IDetailsMessageBoxModel model = new DetailsMessageBoxModel();
            model.Message = message;
            model.Details = details;
            model.AddlInfo = addlInfo;

            IDetailsMessageBoxView view = new DetailsMessageBoxForm();
            view.Title = title;

            IFileSystemService fileSystemService = new FileSystemService();
            ISimpleUIService simpleUIService = new SimpleUIService();

            IDetailsMessageBoxPresenter presenter = new DetailsMessageBoxPresenter(
                view, model, fileSystemService, simpleUIService);

            // Labels are set after the presenter exists but before ShowView, so the modal form
            // opens with them. A style outside these two cases keeps the form's built-in defaults.
            switch (style)
            {
                case DetailsMessageBoxStyle.Info:
                    view.DefaultFileName = "AgiliProve_info.txt";
                    view.HideAddlInfoLabel = "Show Less Info";
                    view.ShowAddlInfoLabel = "Show More Info";
                    break;
                case DetailsMessageBoxStyle.Error:
                    view.DefaultFileName = "AgiliProve_error.txt";
                    view.HideAddlInfoLabel = "Hide Stack Trace";
                    view.ShowAddlInfoLabel = "Show Stack Trace";
                    break;
            }

            presenter.ShowView();
        }
    }
}
