using Microsoft.AppCenter.Crashes;
using System;

namespace MyApp.Views.Features {
  public partial class CamControlPage {
    #region Event Handlers

    private void vvtiCam2RPMLowNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          vvtiCam2RPMHighNumericUpDown.Minimum = vvtiCam2RPMLowNumericUpDown.Value;
          App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow = Convert.ToInt32(vvtiCam2RPMLowNumericUpDown.Value / 100.0);
          ThreePartWriteCallback((byte)0xE6, (byte)0x80, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow));
        }
      }
      catch (Exception ex) {
        Crashes.TrackError(ex);
      }
    }

    private void vvtiCam2TPSNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e) {
      try {
        if (loadCompleted) {
          App.SharedConnectedDevice.SetupTableData.VVTICam2TPS = Convert.ToInt32((double)vvtiCam2TPSNumericUpDown.Value * Convert.ToDouble(2.55));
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
          App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS = Convert.ToInt32((double)vvtiIntakeTPSNumericUpDown.Value * Convert.ToDouble(2.55));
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
