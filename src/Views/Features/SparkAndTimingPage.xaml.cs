/*
 * Sets up the spark and timing page with callbacks supplied by its creator, and sizes the name and
 * value columns to the orientation. The constructor stores the write and menu callbacks, binds the
 * view model and defers buildPage to the main thread. While the page is showing, a "ReloadPage"
 * message clears loadCompleted and rebuilds the page; the subscription is removed when the page
 * disappears. Each size change that differs from the cached width and height reapplies the column
 * layout.
 */
using System;
using Microsoft.AppCenter.Crashes;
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
        /// <summary>
        /// Last size seen by the layout code, compared in OnSizeAllocated so the layout is only
        /// reapplied when the size really changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Gate read by every value handler; while it is false, control changes are not written to
        /// the device.
        /// </summary>
        private bool loadCompleted = false;
        private bool handleSelection = true;
        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;
        private Action BuildMenuCallback;

        public SparkAndTimingPage()
        {
            InitializeComponent();
        }

        public SparkAndTimingPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // Before the first layout pass, Xamarin.Forms reports Width and Height as -1. The
                // first UpdateLayout therefore sees width equal to height and picks the portrait
                // column sizes.
                width = Width;
                height = Height;

                // BindingContext has to be set before UpdateLayout, which casts it to
                // BaseViewModel.
                BindingContext = vm;
                UpdateLayout();

                // buildPage runs on a later main-thread pass, after the constructor has returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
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
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared first so that control changes raised during the rebuild are ignored
                    // by the handlers.
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        buildPage();
                    });
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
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
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // OnSizeAllocated can be called repeatedly with the same size; the comparison
                // skips those calls.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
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
                var vm = (BaseViewModel)BindingContext;
                // Landscape, strictly wider than tall, gets wider columns with start-aligned
                // values. Portrait or square, including the initial -1 by -1 size, gets narrower
                // centred ones.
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
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
