// Stand-in for the folder and file picker of the Windows API Code Pack
// (Microsoft.WindowsAPICodePack.Dialogs), which no package registry here serves. It holds only the
// members that the program calls and hands the work to the framework's own dialogs.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        public string DisplayName;
        public string ExtensionList;

        /// <summary>
        /// extensionList holds extensions such as ".json" or "jpg,png".
        /// </summary>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        /// <summary>
        /// The filter in the form that Microsoft.Win32.OpenFileDialog.Filter takes, for example
        /// "Playlist|*.json".
        /// </summary>
        public string ToFilterString()
        {
            string patterns = string.Join(";", ExtensionList.Split(',', ';').Select(extension => "*." + extension.Trim().TrimStart('*', '.')));
            // A blank display name shows the patterns instead of an empty entry.
            return (DisplayName == "" ? patterns : DisplayName) + "|" + patterns;
        }
    }

    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public string Title { get; set; }
        public List<CommonFileDialogFilter> Filters { get; } = new List<CommonFileDialogFilter>();
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.SelectedPath = InitialDirectory;
                    dialog.Description = Title;
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                }
            }
            else
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.InitialDirectory = InitialDirectory;
                dialog.Title = Title;
                dialog.Multiselect = Multiselect;
                dialog.Filter = string.Join("|", Filters.Select(filter => filter.ToFilterString()));
                if (dialog.ShowDialog() != true)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
