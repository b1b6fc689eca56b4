// Stand-in for Xamarin.Forms: value types and enums (Color, Thickness, CornerRadius, LayoutOptions, GridLength, Rectangle, ...).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        readonly bool isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            isDefault = false;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        Color(bool isDefault) : this(-1, -1, -1, -1) => this.isDefault = isDefault;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => isDefault;

        /// <summary>
        /// The private constructor clamps its -1 arguments, so Default reports R, G, B and A as 0
        /// here; in Xamarin.Forms the components of Color.Default are -1.
        /// </summary>
        public static Color Default { get; } = new Color(true);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Brown = FromRgb(165, 42, 42);
        public static readonly Color DarkGoldenrod = FromRgb(184, 134, 11);
        public static readonly Color DodgerBlue = FromRgb(30, 144, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color HotPink = FromRgb(255, 105, 180);
        public static readonly Color LimeGreen = FromRgb(50, 205, 50);
        public static readonly Color Olive = FromRgb(128, 128, 0);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Teal = FromRgb(0, 128, 128);
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color FromHex(string hex)
        {
            // Lengths other than 3, 4, 6 or 8 digits are not rejected here. Five digits parse as
            // an opaque colour ("12345" gives R 0x01, G 0x23, B 0x45), and more than eight digits
            // throw from uint.Parse. Xamarin.Forms returns Color.Default for any length it does
            // not accept.
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            int a = hex.Length == 8 ? (int)(value >> 24) : 255;
            return FromRgba((int)(value >> 16) & 255, (int)(value >> 8) & 255, (int)value & 255, a);
        }

        public bool Equals(Color other)
            => isDefault || other.isDefault ? isDefault == other.isDefault : R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => isDefault ? -1 : HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString()
            => isDefault ? "Default" : string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}]", A, R, G, B);

        static double Clamp(double value) => value < 0 ? 0 : value > 1 ? 1 : value;
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    /// <summary>
    /// Only a uniform radius exists here, and it is internal; the Xamarin.Forms CornerRadius also
    /// takes four separate corners and exposes TopLeft, TopRight, BottomLeft and BottomRight.
    /// </summary>
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) => Radius = uniformRadius;

        internal double Radius { get; }

        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public enum TextAlignment { Start, Center, End }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public enum NamedSize { Default, Micro, Small, Medium, Large }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum StackOrientation { Vertical, Horizontal }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    public enum Aspect { AspectFit, AspectFill, Fill }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = ~0
    }

    public enum FlyoutBehavior { Disabled, Flyout, Locked }
}
