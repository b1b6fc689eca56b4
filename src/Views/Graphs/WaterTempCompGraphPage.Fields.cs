/*
 * Declares the controls a code-built layout of the page assigns: two layout grids, a title, the
 * connection, info and status images, the chart with its numeric X and Y axes and four
 * scatter-line series, and the show-hide image, tuning-mode picker and rotate-device image.
 */
using Infragistics.XamarinForms.Controls.Charts;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    // The fields the C#-built view (WaterTempCompGraphPage.xaml.cs beside this file) assigns and no file declared.
    public partial class WaterTempCompGraphPage : ContentPage
    {
        private Grid horizontalGridView;
        private Grid verticalGridView;
        private Label title;
        private Image connectionStatusImage;
        private Label infoLabel;
        private Image fuelingImage;
        private Image timingImage;
        private XamDataChart chart;
        private NumericXAxis XAxis;
        private NumericYAxis YAxis;
        private ScatterLineSeries dataTimingSeries;
        private ScatterLineSeries dataFuelSeries;
        private ScatterLineSeries adjustmentOverLay;
        private ScatterLineSeries realTimeOverLay;
        private Image showHideImage;
        private Picker tuningModePicker;
        private Image rotateDeviceImage;
    }
}
