using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using MyApp.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Helpers;

namespace MyApp.Views.Graphs
{
    public partial class WaterTempGraphPage : ContentPage
    {

    }
}
