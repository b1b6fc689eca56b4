/*
 * Shows a page whose name and value column widths and value alignment, kept on the bound view
 * model, follow the page's orientation, and passes a tap to a callback given by the creator. The
 * constructor stores the callbacks, binds the view model, applies an initial layout and queues
 * buildPage on the main thread. While the page is visible, a "ReloadPage" message clears
 * loadCompleted and queues buildPage again. Each size change reapplies the layout, and errors are
 * reported through App Center Crashes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using MyApp.Helpers;
using MyApp.ViewModels;


namespace MyApp.Views.Features
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RetardPage : ContentPage
    {
        /// <summary>
        /// Last size seen, compared in OnSizeAllocated and read by UpdateLayout to choose
        /// orientation.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Set by buildPage and cleared when a reload message arrives, before the rebuild.
        /// </summary>
        bool loadCompleted = false;
        Action FlashWriteCallback = null;
        Action<byte, byte, byte> ThreePartWriteCallback = null;

        public RetardPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // Before layout Xamarin.Forms reports -1 for both, so the first UpdateLayout takes
                // the portrait branch.
                width = Width;
                height = Height;
                BindingContext = vm;

                UpdateLayout();

                Device.BeginInvokeOnMainThread(() => { buildPage(); });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Registered on appearing and removed on disappearing, so reloads only rebuild a
                // visible page.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() => { buildPage(); });
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try {
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try {
                base.OnSizeAllocated(width, height);
                // The same size can be allocated repeatedly, so the view model is updated only on
                // a real change.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try {
                // A BindingContext that is not a BaseViewModel makes this cast throw, which is
                // caught and reported.
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // For example, 800x480 gives 200, 100 and "Start", while 480x800, or equal sides,
                // gives 115, 50 and "Center".
                if (width > height)
                {
                    vm.NameColumnWidth = 200;
                    vm.ValueColumnWidth = 100;
                    vm.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    vm.NameColumnWidth = 115;
                    vm.ValueColumnWidth = 50;
                    vm.ValueColumnHorizontalTextAlignment = "Center";
                }
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }

        public void buildPage()
        {
            try {
                loadCompleted = true;
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }

        void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }
    }
}
