// Stand-in for Xamarin.Forms: XAML attribute values: markup extensions ({Binding}, {StaticResource}, {x:Reference}...) and string conversion.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    internal sealed partial class XamlLoader
    {
        private sealed class Markup
        {
            public string Name;
            public readonly List<object> Positional = new List<object>();
            public readonly List<KeyValuePair<string, object>> Named = new List<KeyValuePair<string, object>>();
        }

        // An attribute value: a markup extension, "{}" + literal text, or plain text.
        private object Value(string text, XElement context)
        {
            if (text == null || !text.StartsWith("{"))
                return text;
            if (text.StartsWith("{}"))
                return text.Substring(2);
            var i = 0;
            var markup = ParseMarkup(text, ref i);
            if (text.Substring(i).Trim() != "")
                throw new FormatException($"Unexpected text after the markup extension: {text.Substring(i)}");
            return Evaluate(markup, context);
        }

        // {Name positional, Key=value, Key={Nested ...}, Key='quoted, text'}
        private static Markup ParseMarkup(string s, ref int i)
        {
            i++;
            SkipSpaces(s, ref i);
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',')
                i++;
            var markup = new Markup { Name = s.Substring(start, i - start) };
            SkipSpaces(s, ref i);
            while (i < s.Length && s[i] != '}')
            {
                if (s[i] == ',')
                {
                    i++;
                    SkipSpaces(s, ref i);
                    continue;
                }
                var k = i;
                while (k < s.Length && (char.IsLetterOrDigit(s[k]) || s[k] == '_' || s[k] == '.' || s[k] == ':'))
                    k++;
                var equals = k;
                SkipSpaces(s, ref equals);
                string key = null;
                if (k > i && equals < s.Length && s[equals] == '=')
                {
                    key = s.Substring(i, k - i);
                    i = equals + 1;
                    SkipSpaces(s, ref i);
                }
                var value = ParseMarkupValue(s, ref i);
                if (key == null)
                    markup.Positional.Add(value);
                else
                    markup.Named.Add(new KeyValuePair<string, object>(key, value));
                SkipSpaces(s, ref i);
            }
            if (i >= s.Length)
                throw new FormatException($"Missing '}}' in {s}");
            i++;
            return markup;
        }

        private static object ParseMarkupValue(string s, ref int i)
        {
            if (i < s.Length && s[i] == '{')
                return ParseMarkup(s, ref i);
            var text = new StringBuilder();
            if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
            {
                var quote = s[i++];
                while (i < s.Length && s[i] != quote)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                        i++;
                    text.Append(s[i++]);
                }
                i++;
                return text.ToString();
            }
            while (i < s.Length && s[i] != ',' && s[i] != '}')
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                    i++;
                text.Append(s[i++]);
            }
            return text.ToString().Trim();
        }

        private static void SkipSpaces(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }

        private object Evaluate(Markup m, XElement context)
        {
            var colon = m.Name.IndexOf(':');
            var ns = (colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(m.Name.Substring(0, colon)))?.NamespaceName
                ?? throw new FormatException($"Undeclared xmlns prefix in {{{m.Name}}}");
            var local = m.Name.Substring(colon + 1);
            if (ns == FormsNs || ns == XNs)
            {
                switch (local.EndsWith("Extension") ? local.Substring(0, local.Length - "Extension".Length) : local)
                {
                    case "Binding":
                        return MakeBinding(m, context);
                    case "StaticResource":
                    // A DynamicResource is looked up once, the same as StaticResource, so the
                    // value does not follow later changes to the resource, unlike Xamarin.Forms,
                    // which keeps the property linked to the resource key.
                    case "DynamicResource":
                        return FindResource((string)Arg(m, "Key", 0, context));
                    case "Reference":
                        return Lookup((string)Arg(m, "Name", 0, context));
                    case "Static":
                        return StaticMember((string)Arg(m, "Member", 0, context), context);
                    case "Type":
                        return ResolveTypeName((string)Arg(m, "TypeName", 0, context), context);
                    case "Null":
                        return null;
                    // The Light value, or else Default, is always used here, and Dark and the
                    // current theme are ignored, unlike Xamarin.Forms, which picks the value for
                    // the app's active theme and updates it when the theme changes.
                    case "AppThemeBinding":
                        return Arg(m, "Light", -1, context) ?? Arg(m, "Default", -1, context);
                    // The Android value, or else Default, is always used here, whatever the
                    // device, unlike Xamarin.Forms, which picks the value that matches
                    // Device.RuntimePlatform.
                    case "OnPlatform":
                        return Arg(m, "Android", -1, context) ?? Arg(m, "Default", -1, context);
                    case "DataTemplate":
                        return new DataTemplate(ResolveTypeName((string)Arg(m, "TypeName", 0, context), context));
                }
            }
            // Any other class, e.g. {Helpers:InverseBoolConverter}: an instance with the named properties set.
            var type = FindType(ns, local + "Extension") ?? FindType(ns, local) ?? throw new TypeLoadException($"Markup extension {m.Name} not found");
            var obj = Activator.CreateInstance(type);
            foreach (var pair in m.Named)
                SetProperty(obj, null, pair.Key, Eval(pair.Value, context));
            // The instance itself is returned and ProvideValue is never called, unlike
            // Xamarin.Forms, which calls ProvideValue on a markup extension and uses what it
            // returns.
            return obj;
        }

        private object MakeBinding(Markup m, XElement context)
        {
            var binding = new Binding { Path = (string)Arg(m, "Path", 0, context) ?? "." };
            foreach (var pair in m.Named.Where(p => p.Key != "Path"))
                SetProperty(binding, null, pair.Key, Eval(pair.Value, context));
            return binding;
        }

        private object Arg(Markup m, string key, int position, XElement context)
        {
            foreach (var pair in m.Named)
                if (pair.Key == key)
                    return Eval(pair.Value, context);
            return position >= 0 && position < m.Positional.Count ? Eval(m.Positional[position], context) : null;
        }

        private object Eval(object value, XElement context)
        {
            return value is Markup nested ? Evaluate(nested, context) : value;
        }

        // {x:Static prefix:Type.Member}
        private static object StaticMember(string qualified, XElement context)
        {
            var dot = qualified.LastIndexOf('.');
            var type = ResolveTypeName(qualified.Substring(0, dot), context);
            var name = qualified.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var field = type.GetField(name, flags);
            if (field != null)
                return field.GetValue(null);
            return (type.GetProperty(name, flags) ?? throw new MissingMemberException($"{qualified} not found")).GetValue(null);
        }

        private static object Convert(object value, Type type, MemberInfo member, string name)
        {
            if (value == null)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return value;
            if (value is string s)
                return FromString(s, type, member, name);
            var op = ImplicitOperator(value.GetType(), type);
            if (op != null)
                return op.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {type.Name}");
        }

        /// <summary>
        /// Named font sizes are fixed numbers in this stub, unlike Xamarin.Forms, which asks the
        /// platform for each named size and the element it is used on.
        /// </summary>
        private static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22
        };

        // A type converter on the property or its type wins; then the Xamarin.Forms value syntaxes.
        private static object FromString(string s, Type type, MemberInfo member, string name)
        {
            var converter = TypeConverterOf(member) ?? TypeConverterOf(type);
            if (converter != null)
                return converter(s);
            if (type == typeof(string) || type == typeof(object))
                return s;
            var text = s.Trim();
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (name == "FontSize" && type == typeof(double) && NamedSizes.TryGetValue(text, out var size))
                return size;
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(GridLength))
                return ParseGridLength(text);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                foreach (var part in text.Split(','))
                    rows.Add(new RowDefinition { Height = ParseGridLength(part) });
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var part in text.Split(','))
                    columns.Add(new ColumnDefinition { Width = ParseGridLength(part) });
                return columns;
            }
            if (type == typeof(Color))
                return ParseColor(text);
            var op = ImplicitOperator(typeof(string), type);
            if (op != null)
                return op.Invoke(null, new object[] { s });
            // Named values: LayoutOptions.CenterAndExpand, GridLength.Auto...
            const BindingFlags statics = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var field = type.GetField(text, statics);
            if (field != null && type.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            var property = type.GetProperty(text, statics);
            if (property != null && type.IsAssignableFrom(property.PropertyType))
                return property.GetValue(null);
            // Numbers: "5", "10,0", "0,25,0,0" -> the constructor taking that many doubles (Thickness, Rectangle, CornerRadius...).
            var parts = text.Split(',');
            var numbers = new double[parts.Length];
            if (parts.All(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            {
                for (var i = 0; i < parts.Length; i++)
                    numbers[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parts.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)));
                if (ctor != null)
                    return ctor.Invoke(numbers.Cast<object>().ToArray());
                var fromDouble = ImplicitOperator(typeof(double), type);
                if (parts.Length == 1 && fromDouble != null)
                    return fromDouble.Invoke(null, new object[] { numbers[0] });
                var add = type.GetMethod("Add", new[] { typeof(double) });
                if (add != null && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    var list = Activator.CreateInstance(type);
                    foreach (var n in numbers)
                        add.Invoke(list, new object[] { n });
                    return list;
                }
            }
            var fromColor = ImplicitOperator(typeof(Color), type);
            if (fromColor != null)
                return fromColor.Invoke(null, new object[] { ParseColor(text) });
            throw new FormatException($"Cannot convert \"{s}\" to {type.Name}");
        }

        // System.ComponentModel.TypeConverterAttribute, or a Xamarin.Forms-style one: a converter with ConvertFromInvariantString.
        private static Func<string, object> TypeConverterOf(MemberInfo member)
        {
            var attribute = member?.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "TypeConverterAttribute");
            var typeName = attribute?.GetType().GetProperty("ConverterTypeName")?.GetValue(attribute) as string;
            var converterType = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
            if (converterType == null)
                return null;
            var converter = Activator.CreateInstance(converterType);
            if (converter is System.ComponentModel.TypeConverter standard)
                return s => standard.ConvertFromInvariantString(s);
            var convert = converterType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
            return convert == null ? null : (Func<string, object>)(s => convert.Invoke(converter, new object[] { s }));
        }

        private static MethodInfo ImplicitOperator(Type from, Type to)
        {
            return to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType)
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }

        // "auto", "*", "2*", "100"
        private static GridLength ParseGridLength(string s)
        {
            s = s.Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (s.EndsWith("*"))
            {
                var factor = s.Substring(0, s.Length - 1).Trim();
                return new GridLength(factor == "" ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture), GridUnitType.Absolute);
        }

        // Names (the Color fields, else the standard colour names) and #RGB, #ARGB, #RRGGBB, #AARRGGBB.
        private static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                int Digit(int i) => System.Convert.ToInt32(hex.Substring(i, 1), 16) * 17;
                int Pair(int i) => System.Convert.ToInt32(hex.Substring(i, 2), 16);
                switch (hex.Length)
                {
                    case 3: return Color.FromRgba(Digit(0), Digit(1), Digit(2), 255);
                    case 4: return Color.FromRgba(Digit(1), Digit(2), Digit(3), Digit(0));
                    case 6: return Color.FromRgba(Pair(0), Pair(2), Pair(4), 255);
                    case 8: return Color.FromRgba(Pair(2), Pair(4), Pair(6), Pair(0));
                }
                throw new FormatException($"{s} is not a colour");
            }
            var field = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && field.FieldType == typeof(Color))
                return (Color)field.GetValue(null);
            var property = typeof(Color).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property != null && property.PropertyType == typeof(Color))
                return (Color)property.GetValue(null);
            var known = System.Drawing.Color.FromName(s);
            if (!known.IsKnownColor)
                throw new FormatException($"{s} is not a colour");
            return Color.FromRgba(known.R, known.G, known.B, known.A);
        }
    }
}
