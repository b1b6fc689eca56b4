/*
 * Shows the connected device's VVTI cam2 and intake RPM and TPS settings in steppers bounded by
 * its limit table, and sends each change back through the three-byte write callback. The
 * constructor stores the callbacks, applies a column layout for the page size, then queues
 * buildPage on the main thread. buildPage loads the stored values and only then sets
 * loadCompleted, so value changes made while loading are not written back. While the page is
 * visible, a "ReloadPage" message clears the flag and rebuilds the page. Each step reports
 * exceptions with Crashes.TrackError and carries on.
 */
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using System;
using Xamarin.Forms;

namespace MyApp.Views.Features {
  public partial class CamControlPage : ContentPage {
    private double width;
    private double height;
    /// <summary>
    /// Gates every ValueChanged handler: false until buildPage finishes, and reset to false before
    /// a reload.
    /// </summary>
    private bool loadCompleted = false;
    private Action FlashWriteCallback;
    private Action<byte, byte, byte> ThreePartWriteCallback;

    public CamControlPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm) {
      try {
        InitializeComponent();
        FlashWriteCallback = flashWriteCallback;
        ThreePartWriteCallback = threePartWriteCallback;

        // These values seed the size comparison in OnSizeAllocated; when width equals height,
        // UpdateLayout takes the narrow branch.
        width = Width;
        height = Height;

        BindingContext = vm;
        UpdateLayout();

        // Queued rather than called directly, so the page is filled after construction returns.
        Device.BeginInvokeOnMainThread(() => {
          buildPage();
        });
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    protected override void OnAppearing() {
      base.OnAppearing();
      try {
        // Clears the flag before the queued rebuild, so stepper changes made during the reload are
        // not sent to the device.
        MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) => {
          loadCompleted = false;
          Device.BeginInvokeOnMainThread(() => {
            buildPage();
          });
        });
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    protected override void OnDisappearing() {
      try {
        // Pairs with the subscription in OnAppearing, so a hidden page does not rebuild on
        // "ReloadPage".
        MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    protected override void OnSizeAllocated(double width, double height) {
      try {
        base.OnSizeAllocated(width, height);

        // UpdateLayout runs only when the size really changes, for example on rotation, not on
        // every layout pass.
        if (this.width != width || this.height != height) {
          this.width = width;
          this.height = height;
          UpdateLayout();
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void UpdateLayout() {
      try {
        var vm = (BaseViewModel)BindingContext;
        // Wider than tall gets wide columns with start-aligned values; otherwise narrow columns
        // with centred values.
        if (width > height) {
          vm.NameColumnWidth = 200;
          vm.ValueColumnWidth = 100;
          vm.ValueColumnHorizontalTextAlignment = "Start";
        }
        else {
          vm.NameColumnWidth = 115;
          vm.ValueColumnWidth = 50;
          vm.ValueColumnHorizontalTextAlignment = "Center";
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    public void buildPage() {
      try {
        var limits = App.SharedConnectedDevice.LimitTableData;
        var setup = App.SharedConnectedDevice.SetupTableData;

        // RPM settings: the ECU keeps RPM / 100, the limit table gives RPM
        LimitedStepper.Set(vvtiCam2RPMLowNumericUpDown, limits.VVTICam2RPMLowMin, limits.VVTICam2RPMLowMax, setup.VVTICam2RPMLow * 100);
        LimitedStepper.Set(vvtiCam2RPMHighNumericUpDown, limits.VVTICam2RPMHighMin, limits.VVTICam2RPMHighMax, setup.VVTICam2RPMHigh * 100);
        LimitedStepper.Set(vvtiIntakeRPMLowNumericUpDown, limits.VVTIIntakeRPMLowMin, limits.VVTIIntakeRPMLowMax, setup.VVTIIntakeRPMLow * 100);
        LimitedStepper.Set(vvtiIntakeRPMHighNumericUpDown, limits.VVTIIntakeRPMHighMin, limits.VVTIIntakeRPMHighMax, setup.VVTIIntakeRPMHigh * 100);

        // TPS settings: the ECU and the limit table keep TPS % * 2.55
        LimitedStepper.Set(vvtiCam2TPSNumericUpDown, limits.VVTICam2TPSMin, limits.VVTICam2TPSMax, Math.Round(setup.VVTICam2TPS / 2.55), 2.55);
        LimitedStepper.Set(vvtiIntakeTPSNumericUpDown, limits.VVTIIntakeTPSMin, limits.VVTIIntakeTPSMax, Math.Round(setup.VVTIIntakeTPS / 2.55), 2.55);

        // Set last, so an exception while filling any stepper leaves the handlers disabled.
        loadCompleted = true;
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void flashWrite_Tapped(object sender, EventArgs e) {
      FlashWriteCallback();
    }

    #region Event Handlers

    private void vvtiCam2RPMLowNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          // Raising the high stepper's minimum to the new low value keeps high at or above low.
          // For example, 3000 is stored as 30 and sent as 0xE6, 0x80, 30.
          vvtiCam2RPMHighNumericUpDown.Minimum = vvtiCam2RPMLowNumericUpDown.Value;
          // Convert.ToInt32 rounds half to even, so 3050 becomes 30. Above 25500, Convert.ToByte
          // throws after SetupTableData is already updated, and no write is sent.
          App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow = Convert.ToInt32(vvtiCam2RPMLowNumericUpDown.Value / 100.0);
          ThreePartWriteCallback((byte)0xE6, (byte)0x80, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void vvtiCam2RPMHighNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          // Unlike the low handler, this one changes no other stepper's bounds.
          App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh = Convert.ToInt32(vvtiCam2RPMHighNumericUpDown.Value / 100.0);
          ThreePartWriteCallback((byte)0xE6, (byte)0x7F, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void vvtiCam2TPSNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          // Stepper percent is converted to the device scale and rounded to the nearest integer,
          // for example 40 becomes 102.
          App.SharedConnectedDevice.SetupTableData.VVTICam2TPS = Convert.ToInt32((double)vvtiCam2TPSNumericUpDown.Value * 2.55);
          ThreePartWriteCallback((byte)0xE6, (byte)0x81, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTICam2TPS));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void vvtiIntakeRPMHighNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          // Lowering the high value caps the low stepper, the mirror of the bound set in the low
          // handler.
          vvtiIntakeRPMLowNumericUpDown.Maximum = vvtiIntakeRPMHighNumericUpDown.Value;
          App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh = Convert.ToInt32(vvtiIntakeRPMHighNumericUpDown.Value / 100.0);
          ThreePartWriteCallback((byte)0xE6, (byte)0x82, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void vvtiIntakeRPMLowNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          // Keeps the intake high stepper at or above the intake low value.
          vvtiIntakeRPMHighNumericUpDown.Minimum = vvtiIntakeRPMLowNumericUpDown.Value;
          App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow = Convert.ToInt32(vvtiIntakeRPMLowNumericUpDown.Value / 100.0);
          ThreePartWriteCallback((byte)0xE6, (byte)0x83, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void vvtiIntakeTPSNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS = Convert.ToInt32((double)vvtiIntakeTPSNumericUpDown.Value * 2.55);
          // Each handler sends 0xE6 followed by its own setting byte, here 0x84, and then the
          // scaled value.
          ThreePartWriteCallback((byte)0xE6, (byte)0x84, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    #endregion
  }
}
