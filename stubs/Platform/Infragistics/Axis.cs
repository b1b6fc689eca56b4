// Stand-in for Infragistics: Axis, NumericXAxis and NumericYAxis, holding range, title and colours.
using Xamarin.Forms;

namespace Infragistics.XamarinForms.Controls.Charts
{
    /// <summary>
    /// These axes only store the values set on them and draw nothing, unlike the Infragistics chart
    /// axes, which render range, title and colours.
    /// </summary>
    public abstract class Axis : BindableObject
    {
        public static readonly BindableProperty CrossingValueProperty = BindableProperty.Create(nameof(CrossingValue), typeof(object), typeof(Axis));
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Axis));
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Axis));
        public static readonly BindableProperty TitleTextColorProperty = BindableProperty.Create(nameof(TitleTextColor), typeof(Brush), typeof(Axis));

        public Axis CrossingAxis { get; set; }

        public object CrossingValue { get => GetValue(CrossingValueProperty); set => SetValue(CrossingValueProperty, value); }

        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public Brush TitleTextColor { get => (Brush)GetValue(TitleTextColorProperty); set => SetValue(TitleTextColorProperty, value); }
    }

    public abstract class NumericAxisBase : Axis
    {
        public double MinimumValue { get; set; }

        public double MaximumValue { get; set; }

        public double Interval { get; set; }
    }

    public class NumericXAxis : NumericAxisBase
    {
    }

    public class NumericYAxis : NumericAxisBase
    {
    }
}
