/*
 * Model, view and presenter contracts for a message box that shows a message, details and
 * additional info. The presenter holds the view and model and handles showing, refreshing
 * contents, toggling additional info and saving to file. The view points back to its presenter and
 * holds the displayed text, the title and the labels for its buttons.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.UI
{
    public interface IDetailsMessageBoxModel
    {
        string Message { get; set; }
        string Details { get; set; }
        string AddlInfo { get; set; }
    }

    public interface IDetailsMessageBoxPresenter
    {
        IDetailsMessageBoxView View { get; }
        IDetailsMessageBoxModel Model { get; }
        void ShowView();
        void UpdateContents();
        void ToggleShowAddlInfo();
        void SaveToFile();
    }

    public interface IDetailsMessageBoxView
    {
        IDetailsMessageBoxPresenter Presenter { get; set; }
        
        string Contents { get; set; }
        string Title { get; set; }

        bool ShowAddlInfoButton { get; set; }
        string ShowAddlInfoLabel { get; set; }
        string HideAddlInfoLabel { get; set; }
        string CurrentAddlInfoLabel { get; set; }

        string SaveToFileLabel { get; set; }
        string DefaultFileName { get; set; }

        string CloseLabel { get; set; }

        void ShowView();
    }
}
