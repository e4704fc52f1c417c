// Stand-in for MahApps.Metro's MetroDialogSettings: the button captions of the message dialog.
namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
    }
}
