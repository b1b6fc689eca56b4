// Stand-in for Infragistics: Series, MarkerSeries, ScatterLineSeries and MarkerType. A series holds its points in ItemsSource.
using System.Collections;
using Xamarin.Forms;

namespace Infragistics.XamarinForms.Controls.Charts
{
    public abstract class Series : VisualElement
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Series));
        public static readonly BindableProperty BrushProperty = BindableProperty.Create(nameof(Brush), typeof(Brush), typeof(Series));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public Brush Brush { get => (Brush)GetValue(BrushProperty); set => SetValue(BrushProperty, value); }

        /// <summary>
        /// Thickness is a plain property here, as are MarkerType, the axes and the member paths,
        /// while Infragistics declares them as bindable properties.
        /// </summary>
        public double Thickness { get; set; }
    }

    public abstract class MarkerSeries : Series
    {
        public static readonly BindableProperty MarkerBrushProperty = BindableProperty.Create(nameof(MarkerBrush), typeof(Brush), typeof(MarkerSeries));
        public static readonly BindableProperty MarkerOutlineProperty = BindableProperty.Create(nameof(MarkerOutline), typeof(Brush), typeof(MarkerSeries));

        public Brush MarkerBrush { get => (Brush)GetValue(MarkerBrushProperty); set => SetValue(MarkerBrushProperty, value); }

        public Brush MarkerOutline { get => (Brush)GetValue(MarkerOutlineProperty); set => SetValue(MarkerOutlineProperty, value); }

        public MarkerType MarkerType { get; set; }
    }

    public class ScatterLineSeries : MarkerSeries
    {
        public NumericXAxis XAxis { get; set; }

        public NumericYAxis YAxis { get; set; }

        public string XMemberPath { get; set; }

        public string YMemberPath { get; set; }
    }

    public enum MarkerType
    {
        /// <summary>
        /// Only Circle is defined, unlike the Infragistics enum, which has more marker shapes.
        /// </summary>
        Circle
    }
}
