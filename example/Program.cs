using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Text;

namespace MyApp.Example
{
    // What the Android head's MainActivity does, on the text host that stands in for the phone.
    public static class Program
    {
        public static void Main()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var host = new TextHost(Console.In, Console.Out);
            Forms.Init(host);
            host.LoadApplication(new App());
            host.Run();
            Environment.Exit(0);
        }
    }
}
