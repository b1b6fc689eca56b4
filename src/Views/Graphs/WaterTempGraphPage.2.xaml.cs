using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using MyApp.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Helpers;
using MyApp.Models.Graphs;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterTempGraphPage : ContentPage
    {

    }
}
