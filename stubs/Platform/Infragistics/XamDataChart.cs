// Stand-in for Infragistics: SeriesViewer and XamDataChart, holding the series and axes the app sets; nothing is drawn.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Infragistics.XamarinForms.Controls.Charts
{
    public class SeriesViewer : View
    {
        // Each added series becomes the chart's child, so it binds to the chart's binding context.
        public SeriesViewer()
        {
            Series.CollectionChanged += (sender, e) =>
            {
                foreach (Series series in e.NewItems)
                    series.Parent = this;
            };
        }

        public SeriesCollection Series { get; } = new SeriesCollection();
    }

    public class XamDataChart : SeriesViewer
    {
        public AxisCollection Axes { get; } = new AxisCollection();
    }

    public class SeriesCollection : ObservableCollection<Series>
    {
    }

    public class AxisCollection : ObservableCollection<Axis>
    {
    }
}
