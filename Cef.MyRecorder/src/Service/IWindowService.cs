namespace Cef.MyRecorder.Service
{
    #region Using Namespaces

    using Cef.MyRecorder.ViewModel;
    using System.Collections.Generic;

    #endregion

    public interface IWindowService
    {
        bool? ShowMultiInstanceNewRecordDialog(MultiInstanceRecordViewModel dataContext);

        IEnumerable<MultiInstanceRecordViewModel> ShowOpenMultiInstanceRecordDialog();

        void ShowMultiInstanceRecordWindow(MultiInstanceRecordViewModel dataContext);

        void FocusRecordWindow(MultiInstanceRecordViewModel dataContext);

        string ShowOpenImageDialog(string initialDirectory);

        bool ShowYesNoDialog(string message, string caption);

        bool? ShowApplicationConfigurationDialog();

        string ShowSelectDirectoryDialog();

        bool ShowSaveDontSaveRecordDialog(ref string name);
    }
}
