/*
 * Shows one numeric control for the fuel matrix RPM resolution and writes changes to the connected
 * device. The constructor stores the write callbacks and queues buildPage on the main thread.
 * buildPage fills the control from the shared limit and setup tables, then sets loadCompleted so
 * later value changes are written back. While the page is visible, a ReloadPage message clears the
 * flag and rebuilds the page.
 */
using System;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
  // The fuel matrix's RPM resolution (register 113), after TimingMatrixPage.
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FuelMatrixPage: ContentPage
  {
    private bool loadCompleted = false;
    private Action FlashWriteCallback;
    private Action<byte, byte, byte> ThreePartWriteCallback;

    public FuelMatrixPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
    {
      try
      {
        InitializeComponent();
        FlashWriteCallback = flashWriteCallback;
        ThreePartWriteCallback = threePartWriteCallback;
        this.BindingContext = vm;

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
          // Clearing the flag first stops the value that buildPage sets from being sent to the
          // device as if the user had changed it.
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
      MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
    }

    private void flashWrite_Tapped(object sender, EventArgs e)
    {
      FlashWriteCallback();
    }

    public void buildPage()
    {
      try
      {
        var limits = App.SharedConnectedDevice.LimitTableData;
        // Both limits at 255 hide the control; otherwise, equal limits show the value but disable
        // editing.
        if (limits.FuelMatrixRPMResolutionMin == 255 && limits.FuelMatrixRPMResolutionMax == 255)
        {
          rpmIncrementNumericUpDown.IsVisible = false;
        }
        else
        {
          // The control shows the stored resolution times 100, so a stored 5 appears as 500.
          rpmIncrementNumericUpDown.Value = (App.SharedConnectedDevice.SetupTableData.FuelMatrixRPMResolution * 100);

          if (limits.FuelMatrixRPMResolutionMin == limits.FuelMatrixRPMResolutionMax)
          {
            rpmIncrementNumericUpDown.IsEnabled = false;
          }
          else
          {
            rpmIncrementNumericUpDown.Minimum = limits.FuelMatrixRPMResolutionMin;
            rpmIncrementNumericUpDown.Maximum = limits.FuelMatrixRPMResolutionMax;
          }
        }
        loadCompleted = true;
      }
      catch (Exception ex)
      {
        Crashes.TrackError(ex);
      }
    }

    private void rpmIncrementNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
    {
      try
      {
        if (loadCompleted)
        {
          // Dividing by 100 reverses that scale, and Convert.ToInt32 rounds halves to even, so 650
          // stores 6. A result over 255 makes Convert.ToByte throw after the table has already
          // been updated, so the write is skipped.
          App.SharedConnectedDevice.SetupTableData.FuelMatrixRPMResolution = Convert.ToInt32(rpmIncrementNumericUpDown.Value / 100.0);
          ThreePartWriteCallback(230, 113, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelMatrixRPMResolution));
        }
      }
      catch (Exception ex)
      {
        Crashes.TrackError(ex);
      }
    }
  }
}
