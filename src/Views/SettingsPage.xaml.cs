/*
 * Settings page that lays out a name/value list to suit the page's orientation and edits one
 * stored property, "MaxPollErrorCount", kept in the application's properties dictionary. The
 * constructor binds the given view model, applies a first layout, then queues buildPage on the
 * main thread to load the stored value. OnSizeAllocated reruns the layout whenever the size
 * changes. loadCompleted keeps the value-changed handler from saving until buildPage has set the
 * initial value. The two buttons hand control back to the caller through the supplied callbacks,
 * and every handler reports exceptions to App Center instead of letting them escape.
 */
using System;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Crashes;

namespace MyApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Last size the layout was computed for; compared in OnSizeAllocated so UpdateLayout runs
        /// only on a real change.
        /// </summary>
        double width = 0;
        double height = 0;
        private bool loadCompleted = false;

        private Action ExitCallback;
        private Action OfflineModeCallback;

        public SettingsPage(BaseViewModel vm, Action exitCallback, Action offlineModeCallback)
        {
            this.InitializeComponent();

            // Before the first layout pass Xamarin.Forms reports -1 for both, so the first
            // UpdateLayout picks the portrait widths.
            width = this.Width;
            height = this.Height;

            this.ExitCallback = exitCallback;
            this.OfflineModeCallback = offlineModeCallback;

            this.BindingContext = vm;

            // Must follow the BindingContext assignment, because UpdateLayout casts BindingContext
            // to BaseViewModel.
            this.UpdateLayout();

            Device.BeginInvokeOnMainThread(() =>
            {
                this.buildPage();
            });
        }

        protected override void OnDisappearing()
        {
            try
            {
                MessagingCenter.Unsubscribe<SettingsPage>(this, "SettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    this.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                // A binding context that isn't a BaseViewModel throws here and is only reported.
                BaseViewModel baseViewmodel = (BaseViewModel)this.BindingContext;

                // For example 800x480 gives 200/100 with Start alignment, while 480x800 or a
                // square page gives 115/50 with Center alignment.
                if (this.width > this.height)
                {
                    baseViewmodel.NameColumnWidth = 200;
                    baseViewmodel.ValueColumnWidth = 100;
                    baseViewmodel.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    baseViewmodel.NameColumnWidth = 115;
                    baseViewmodel.ValueColumnWidth = 50;
                    baseViewmodel.ValueColumnHorizontalTextAlignment = "Center";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void buildPage()
        {
            try
            {
                // A missing key is seeded with 1, so the control never loads an absent value.
                if (Application.Current.Properties.ContainsKey("MaxPollErrorCount") == false)
                {
                    Application.Current.Properties.Add("MaxPollErrorCount", 1);
                }

                this.maxPollErrorCountNumericUpDown.Value = Convert.ToDouble(Application.Current.Properties["MaxPollErrorCount"]);

                // Set only after Value is assigned, so the ValueChanged event raised by that
                // assignment doesn't save.
                this.loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async void maxPollErrorCountNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (this.loadCompleted == true)
                {
                    // The value is stored as a double, while the seeded default is an int.
                    if (Application.Current.Properties.ContainsKey("MaxPollErrorCount") == false)
                    {
                        Application.Current.Properties.Add("MaxPollErrorCount", this.maxPollErrorCountNumericUpDown.Value);
                    }
                    else
                    {
                        Application.Current.Properties["MaxPollErrorCount"] = this.maxPollErrorCountNumericUpDown.Value;
                    }
                    Application.Current.SavePropertiesAsync();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void OfflineMode_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null callback throws, and the exception is reported like any other.
                this.OfflineModeCallback.Invoke();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void ExitThread_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.ExitCallback.Invoke();
            }
            catch (Exception ex) 
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
