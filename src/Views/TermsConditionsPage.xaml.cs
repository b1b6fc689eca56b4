/*
 * Xamarin.Forms page whose content comes entirely from its compiled XAML, built by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsConditionsPage : ContentPage
    {
        public TermsConditionsPage()
        {
            InitializeComponent();
        }
    }
}
