/*
 * Fills labels with the product details of App.SharedConnectedDevice and widens or narrows the
 * name column to suit the page's shape. The constructor stores the callbacks, sets the view model
 * as BindingContext, runs UpdateLayout once with the size it reads then, and queues buildPage on
 * the main thread, so the labels are filled after the constructor returns. OnSizeAllocated keeps
 * the last size and calls UpdateLayout only when that size changes. UpdateLayout writes
 * NameColumnWidth on the BaseViewModel held in BindingContext. Each handler catches its own
 * exceptions and reports them to App Center Crashes.
 */
using System;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Crashes;

namespace MyApp.Views
{
    /// <summary>
    /// Shows the product details of the connected device (or of the map opened offline)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInformationPage : ContentPage
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated; an allocation with the same width and height is
        /// skipped.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// Run by flashWrite_Tapped. It may be null, as the parameterless constructor passes, and
        /// then a tap does nothing.
        /// </summary>
        private Action FlashWriteCallback;
        private Action AssignDeviceWriteCallback;

        /// <summary>
        /// Gives a fresh BaseViewModel so that UpdateLayout's cast of BindingContext succeeds.
        /// </summary>
        public DeviceInformationPage() : this(null, new BaseViewModel(), null)
        {
        }

        public DeviceInformationPage(Action flashWriteCallback, BaseViewModel vm, Action assignDeviceWriteCallback)
        {
            this.InitializeComponent();

            width = this.Width;
            height = this.Height;

            this.FlashWriteCallback = flashWriteCallback;
            this.AssignDeviceWriteCallback = assignDeviceWriteCallback;

            this.BindingContext = vm;

            // Sets the column before any size allocation; when width equals height, as with two
            // zeros, the narrow 115 column is chosen.
            this.UpdateLayout();

            Device.BeginInvokeOnMainThread(() =>
            {
                this.buildPage();
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // Only a real change recalculates: going from 400x800 to 800x400 switches
                // NameColumnWidth from 115 to 200.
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
                // A BindingContext that is null or not a BaseViewModel throws here, the catch
                // reports it, and the width stays as it was.
                BaseViewModel baseViewmodel = (BaseViewModel)this.BindingContext;

                if (this.width > this.height)
                {
                    baseViewmodel.NameColumnWidth = 200;
                }
                else
                {
                    baseViewmodel.NameColumnWidth = 115;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// With no connected device or no product details it returns and leaves the labels
        /// unchanged; numbers are shown through ToString.
        /// </summary>
        public void buildPage()
        {
            try
            {
                Product product = App.SharedConnectedDevice?.ProductDetails;
                if (product == null)
                {
                    return;
                }

                serialNumberLabel.Text = product.CalculatedSerialNo;
                boardSerialNumberLabel.Text = product.CalculatedBoardSerialNo;
                firmwareNameLabel.Text = product.FirmwareName;
                firmwareProgramNoLabel.Text = product.FirmwareProgramNo.ToString();
                softwareVersionLabel.Text = product.SWVersion;
                protocolVersionLabel.Text = product.ProtocolVersion.ToString();
                hardwareReleaseLabel.Text = product.CalculatedHardwareReleaseID.ToString();
                productReleaseLabel.Text = product.ProductReleaseID.ToString();
                customerCodeLabel.Text = product.CalculatedCustomerCode.ToString();
                creditsLabel.Text = product.Credits.ToString();
                sponsorCounterLabel.Text = product.SponsorCounter.ToString();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void flashWrite_Tapped(object sender, EventArgs e)
        {
            try
            {
                this.FlashWriteCallback?.Invoke();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
