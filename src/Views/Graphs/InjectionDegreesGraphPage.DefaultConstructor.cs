/*
 * Gives the page a parameterless constructor that builds its XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MyApp.Models;
using MyApp.Services;
using MyApp.Helpers;
using Microsoft.AppCenter.Analytics;
using System.Runtime.CompilerServices;
using Debug = System.Diagnostics.Debug;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InjectionDegreesGraphPage : ContentPage
    {

        public InjectionDegreesGraphPage()
        {
            // Loads the markup-declared controls, so named element fields stay null until this
            // call returns.
            InitializeComponent();
        }
    }
}
