/*
 * Builds the app's Shell from its XAML, registers two named page routes for Shell navigation, and
 * makes the shell its own binding source.
 */
using MyApp.Views;
using MyApp.Views.Graphs;
using Xamarin.Forms;

namespace MyApp
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            Routing.RegisterRoute("main/connect", typeof(ConnectPage));
            Routing.RegisterRoute("dynamicTimingGraph", typeof(DynamicTimingGraphPage));
            BindingContext = this;
        }
    }
}
