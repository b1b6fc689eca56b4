using System;
using System.IO;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(MyApp.Services.LocalFileProvider))]

namespace MyApp.Services
{
    /// <summary>
    /// Saves text files in the app's documents folder, in Windows-1252: the map and log files carry their tables one
    /// byte a character in that code page.
    /// </summary>
    public class LocalFileProvider : ILocalFileProvider
    {
        static LocalFileProvider()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public bool SaveTextFile(string contents, string filename)
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                File.WriteAllText(Path.Combine(folder, filename), contents, Encoding.GetEncoding(1252));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
