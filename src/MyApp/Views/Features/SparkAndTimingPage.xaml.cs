using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using DrawingPoint = System.Drawing.Point;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SparkAndTimingPage : ContentPage
    {
        public SparkAndTimingPage()
        {
            InitializeComponent();
        }
    }
}
