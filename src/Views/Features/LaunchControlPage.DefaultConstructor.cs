/*
 * Gives the launch control page a parameterless constructor whose only work is calling
 * InitializeComponent to build the page's declared controls.
 */
using MyApp.ViewModels.Features;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Models;
using Infragistics;

namespace MyApp.Views.Features
{
    public partial class LaunchControlPage : ContentPage
    {
        public LaunchControlPage()
        {
            InitializeComponent();
        }
    }
}
