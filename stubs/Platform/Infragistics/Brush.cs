// Stand-in for Infragistics: Brush, SolidColorBrush and BrushTypeConverter (colour names such as "LimeGreen").
using System;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Forms;

namespace Infragistics.XamarinForms
{
    [System.ComponentModel.TypeConverter(typeof(BrushTypeConverter))]
    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class BrushTypeConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var c = System.Drawing.Color.FromName(((string)value).Trim());
            return new SolidColorBrush(Color.FromRgba(c.R, c.G, c.B, c.A));
        }
    }
}
