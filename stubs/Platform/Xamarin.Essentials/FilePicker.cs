// Stand-in for Xamarin.Essentials: FilePicker, PickOptions, FileResult. The host asks the user for a path.
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Text;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        // An empty answer means the user cancelled.
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            string path = await TextHost.Current.ShowDialog("file", options?.PickerTitle ?? "Pick a file", null);
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }

    public class PickOptions
    {
        public static PickOptions Default => new PickOptions();

        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }
    }
}
