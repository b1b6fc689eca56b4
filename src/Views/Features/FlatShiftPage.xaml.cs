/*
 * Shows and edits one flat shift delay setting held in the shared connected device's limit and
 * setup tables, with the view model supplying column widths and alignment that depend on
 * orientation. Construction binds the view model, sets the layout and queues buildPage, which
 * configures the control from the device limits and then sets loadCompleted. Later control changes
 * are halved, stored in the setup table and sent through the three-byte write callback. While the
 * page is visible, a "ReloadPage" message clears loadCompleted and rebuilds the page. Each handler
 * catches exceptions and reports them to App Center.
 */
using System;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlatShiftPage : ContentPage
    {
        private double width;
        private double height;
        /// <summary>
        /// Gates the ValueChanged handler so that buildPage assigning the control's value is not
        /// sent back to the device as an edit.
        /// </summary>
        private bool loadCompleted = false;

        /// <summary>
        /// Supplied by the page's creator and run unchanged when the flash write element is tapped.
        /// </summary>
        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;

        public FlatShiftPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // These hold whatever size the page has at construction, and UpdateLayout chooses
                // portrait unless width exceeds height; OnSizeAllocated replaces them once real
                // sizes arrive.
                width = Width;
                height = Height;
                // Must come before UpdateLayout, which casts BindingContext to read the view
                // model.
                BindingContext = vm;

                UpdateLayout();
                // Runs buildPage later on the UI thread instead of inside the constructor.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The subscription exists only between appearing and disappearing, so reload
                // messages sent while the page is hidden are ignored.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        buildPage();
                    });
                });
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // Layout is recomputed only when the size actually changes, since this override
                // can be called repeatedly with the same values.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;

                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                // A null BindingContext makes the first assignment throw, and that exception is
                // caught and reported below.
                BaseViewModel vm = (BaseViewModel)BindingContext;

                /*
                 * LANDSCAPE MODE
                 * - Value column is Start aligned
                 * - Name column is 200 wide, value column is 100 wide
                 * PORTRAIT MODE
                 * - Value column is Center aligned
                 * - Name column is 115 wide, value column is 50 wide
                */
                if (width > height)
                {
                    // Landscape mode
                    vm.NameColumnWidth = 200;
                    vm.ValueColumnWidth = 100;
                    vm.ValueColumnHorizontalTextAlignment = TextAlignment.Start.ToString();
                }
                else
                {
                    // Portrait mode
                    vm.NameColumnWidth = 115;
                    vm.ValueColumnWidth = 50;
                    vm.ValueColumnHorizontalTextAlignment = TextAlignment.Center.ToString();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public void buildPage()
        {
            try
            {
                /*
                 * Set up the controls on the page
                 */
                // Flat Shift Delay
                if (App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin == 255 && App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax == 255)
                {
                    // Min and max both 255 hides the control, and its value is then left unset.
                    flatShiftDelayNumericUpDown.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin == App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax)
                    {
                        // Equal limits leave the control disabled, and its default range is kept.
                        flatShiftDelayNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        flatShiftDelayNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin;
                        flatShiftDelayNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax;
                    }

                    // The setup table holds the delay in 2 ms units, so a stored 25 shows as 50.
                    flatShiftDelayNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.FlatShiftDelay * 2;
                }

                // From here on, user changes to the control are written to the device.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        private void flatShiftDelayNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // 2mS units on the ECU
                    App.SharedConnectedDevice.SetupTableData.FlatShiftDelay = Convert.ToInt32(flatShiftDelayNumericUpDown.Value / 2);
                    // Convert.ToInt32 rounds halves to even, so 51 becomes 26. The two fixed bytes
                    // are passed as they are, and a result above 255 makes Convert.ToByte throw
                    // after the setup table has already been updated.
                    ThreePartWriteCallback(0xE6, 0x85, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FlatShiftDelay));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
