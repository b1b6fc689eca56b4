/*
 * Lets the user view and change the connected device's timing matrix RPM resolution. The
 * constructor stores two write callbacks, binds the view model, sizes the list columns and queues
 * buildPage on the main thread. buildPage sets up the numeric control from the shared device's
 * limit and setup tables, then raises loadCompleted. Only after that do value changes write back
 * through the three-byte callback. While the page is shown, a "ReloadPage" message rebuilds the
 * control, and size changes switch the view model's column widths between landscape and portrait.
 */
using System;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TimingMatrixPage: ContentPage
  {
    #region Private Fields

    private double width;
    private double height;
    /// <summary>
    /// Stays false until buildPage finishes, so the value buildPage assigns to the control is not
    /// sent back to the device as if the user had changed it.
    /// </summary>
    private bool loadCompleted = false;
    private Action FlashWriteCallback;
    private Action<byte, byte, byte> ThreePartWriteCallback;

    #endregion Private Fields

    #region Public Constructors

    public TimingMatrixPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
    {
      try
      {
        InitializeComponent();
        FlashWriteCallback = flashWriteCallback;
        ThreePartWriteCallback = threePartWriteCallback;

        width = this.Width;
        height = this.Height;

        //
        // bind the view model.
        //
        this.BindingContext = vm;
        // Must run after BindingContext is set, because UpdateLayout casts BindingContext to
        // BaseViewModel.
        UpdateLayout();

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

    #endregion Public Constructors

    #region Protected Methods

    protected override void OnAppearing()
    {
      base.OnAppearing();
      try
      {
        MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
        {
          // Clear the flag first so the value reassigned during the rebuild does not trigger a
          // write.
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

        // Relayout only when the size actually changes, since this override can run repeatedly
        // with the same dimensions.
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



    #endregion Protected Methods

    #region Private Methods

    private void UpdateLayout()
    {
      try
      {
        var vm = (BaseViewModel)this.BindingContext;

        // Equal width and height fall through to the portrait settings.
        if (this.width > this.height)
        {
          //
          // Landscape mode
          //
          vm.NameColumnWidth = 200;
          vm.ValueColumnWidth = 100;
          vm.ValueColumnHorizontalTextAlignment = "Start";
        }
        else
        {
          //
          // Portrait mode
          //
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

    private void flashWrite_Tapped(object sender, EventArgs e)
    {
      FlashWriteCallback();
    }


    public void buildPage()
    {
      try
      {
        // When both limits are 255, the control is hidden and none of its value or bounds are set.
        if (App.SharedConnectedDevice.LimitTableData.TimingMatrixRPMResolutionMin == 255 &&
           App.SharedConnectedDevice.LimitTableData.TimingMatrixRPMResolutionMax == 255)
        {
          rpmIncrementNumericUpDown.IsVisible = false;
        }
        else
        {
          // The setup table holds the resolution in hundreds of RPM, so a stored 5 is shown as
          // 500.
          rpmIncrementNumericUpDown.Value = (App.SharedConnectedDevice.SetupTableData.TimingMatrixRPMResolution * 100);

          // When min equals max, the control shows the value but is disabled, and its bounds are
          // left unset.
          if (App.SharedConnectedDevice.LimitTableData.TimingMatrixRPMResolutionMin == App.SharedConnectedDevice.LimitTableData.TimingMatrixRPMResolutionMax)
          {
            rpmIncrementNumericUpDown.IsEnabled = false;
          }
          else
          {
            rpmIncrementNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.TimingMatrixRPMResolutionMin;
            rpmIncrementNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.TimingMatrixRPMResolutionMax;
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
        if(loadCompleted == true)
        {
          // Converts back to hundreds with Convert.ToInt32, which rounds halves to even. So 550
          // stores 6 and 450 stores 4.
          App.SharedConnectedDevice.SetupTableData.TimingMatrixRPMResolution = Convert.ToInt32((rpmIncrementNumericUpDown.Value / 100.0));
          // Sends the new resolution as the third byte after the fixed pair 230, 114. A resolution
          // above 255 makes Convert.ToByte throw, and the catch below only records that error.
          ThreePartWriteCallback(230, 114,
              Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TimingMatrixRPMResolution));
        }
      }
      catch (Exception ex)
      {
        Crashes.TrackError(ex);
      }
    }

    #endregion Private Methods
  }
}
