using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MahApps.Metro.Controls;

namespace JSONEditor
{
    public partial class MainWindow : MetroWindow
    {
        private MainViewModel mainViewModel;

        public MainWindow()
        {
            InitializeComponent();

            // Built here, after App_Startup has stored the command-line file to open.
            mainViewModel = new MainViewModel();
            this.DataContext = mainViewModel;
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Records (*.xkts, *.json) | *.xkts; *.json";

            if (dlg.ShowDialog() == true)
            {
                mainViewModel.openFile(dlg.FileName);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.saveFile();
        }

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.undo();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.redo();
        }

        /// <summary>
        /// Every edited value, type, mode and comment of a row ends here once it is written back.
        /// </summary>
        private void CommandsDataGrid_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            mainViewModel.commitChange();
        }

        /// <summary>
        /// The expand or collapse button of a group header row.
        /// </summary>
        private void GroupButton_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.toggleGroup((Command)DataGridRow.GetRowContainingElement((FrameworkElement)sender).Item);
        }

        /// <summary>
        /// The image of an image command opens the extract wizard on it.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.openExtractWizard((Command)DataGridRow.GetRowContainingElement((FrameworkElement)sender).Item);
        }
    }

    /// <summary>
    /// Shows an IntegerTextBox value as text and gives it back as an int, which is the only value
    /// it takes; other text is refused.
    /// </summary>
    public class IntegerValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int number;
            return int.TryParse((string)value, NumberStyles.Integer, culture, out number) ? (object)number : DependencyProperty.UnsetValue;
        }
    }
}
