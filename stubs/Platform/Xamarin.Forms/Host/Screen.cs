// Stand-in for the phone's screen: the page on top as text, one line per visible named element, then the open dialogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Xamarin.Forms.Platform.Text
{
    public sealed partial class TextHost
    {
        string Render()
        {
            var screen = new StringBuilder();
            Page page = application?.TopPage;
            if (page == null)
                screen.AppendLine("== (no page) ==");
            else
            {
                var names = FieldNames(page);
                screen.AppendLine("== " + page.GetType().Name + (page.Title == null ? "" : ": " + page.Title) + " ==");
                foreach (var (element, visible) in Walk(page))
                {
                    string name = NameOf(element, names);
                    if (!visible || (name == null && !(element is ListView)))
                        continue;
                    if (element is ListView list)
                        RenderList(screen, name ?? "list", list);
                    else if (ChartSeries(element) is IEnumerable series)
                        RenderChart(screen, name, element, series, names);
                    else
                        screen.AppendLine(name + ": " + element.GetType().Name + ValueOf(element));
                }
            }
            lock (gate)
                foreach (Dialog dialog in pending)
                    screen.AppendLine(">> " + dialog.Text);
            return screen.ToString().TrimEnd();
        }

        // The page's elements depth-first, each with whether it is on screen. The title view shows only with the navigation bar.
        static IEnumerable<(Element Element, bool Visible)> Walk(Page page)
        {
            View titleView = Shell.GetTitleView(page);
            var walked = new List<(Element, bool)>();
            if (titleView != null)
                Walk(titleView, Shell.GetNavBarIsVisible(page), walked);
            foreach (Element child in page.LogicalChildren.Where(c => c != titleView))
                Walk(child, true, walked);
            return walked;
        }

        static void Walk(Element element, bool visible, List<(Element, bool)> walked)
        {
            // An element counts as visible whenever it and all its ancestors have IsVisible set,
            // even if it is scrolled off or clipped, unlike a phone screen, which shows only what
            // fits.
            visible &= !(element is VisualElement visual) || visual.IsVisible;
            walked.Add((element, visible));
            if (ChartSeries(element) != null)
                return;
            foreach (Element child in element.LogicalChildren.ToArray())
                Walk(child, visible, walked);
        }

        // Names of the page's fields by the objects they hold: the x:Name fields of XAML pages and the fields of pages built in code.
        static Dictionary<object, string> FieldNames(Page page)
        {
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            for (Type type = page.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.FieldType.IsValueType && field.GetValue(page) is object value && !names.ContainsKey(value))
                        names[value] = field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
            return names;
        }

        static string NameOf(object element, Dictionary<object, string> names)
            => names.TryGetValue(element, out string name) ? name : (element as Element)?.StyleId;

        static string ValueOf(Element element)
        {
            string value;
            switch (element)
            {
                case Label label: value = " " + OneLine(label.Text); break;
                case Button button: value = " " + OneLine(button.Text); break;
                case Entry entry: value = " " + OneLine(entry.Text); break;
                case Picker picker:
                    // A picker lists all its items inline, while a phone shows them only once the
                    // picker is opened.
                    value = " " + (picker.SelectedIndex < 0 ? "-" : OneLine(picker.Items[picker.SelectedIndex]))
                        + " [" + picker.SelectedIndex + " of " + picker.Items.Count + ": " + string.Join(" | ", picker.Items.Select(OneLine)) + "]";
                    break;
                case Stepper stepper:
                    value = " " + Number(stepper.Value) + " [" + Number(stepper.Minimum) + ".." + Number(stepper.Maximum) + " step " + Number(stepper.Increment) + "]";
                    break;
                case CheckBox checkBox: value = checkBox.IsChecked ? " checked" : " unchecked"; break;
                case ActivityIndicator indicator: value = indicator.IsRunning ? " running" : " stopped"; break;
                case ProgressBar progressBar: value = " " + Number(progressBar.Progress); break;
                case Image image:
                    value = " " + ((image.Source as FileImageSource)?.File ?? image.Source?.ToString());
                    if (!image.BackgroundColor.IsDefault && image.BackgroundColor != Color.Transparent)
                        value += " bg=" + ColorName(image.BackgroundColor);
                    break;
                default: value = ""; break;
            }
            return element is VisualElement visual && !visual.IsEnabled ? value + " (disabled)" : value;
        }

        static void RenderList(StringBuilder screen, string name, ListView list)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            screen.AppendLine(name + ": ListView " + items.Count + " items");
            // Every item is printed, not only the rows a phone would fit, and an item template
            // that does not make a TextCell falls back to the item's ToString.
            foreach (object item in items)
            {
                var cell = list.ItemTemplate?.CreateContent() as TextCell;
                if (cell != null)
                    cell.BindingContext = item;
                screen.AppendLine("  - " + (cell == null ? OneLine(item?.ToString()) : OneLine(cell.Text) + (cell.Detail == null ? "" : " | " + OneLine(cell.Detail))));
            }
        }

        // A chart (the Infragistics stand-in) is found by its Series: each shown series with its items' (X,Y) points.
        static void RenderChart(StringBuilder screen, string name, Element chart, IEnumerable series, Dictionary<object, string> names)
        {
            screen.AppendLine(name + ": " + chart.GetType().Name);
            int index = 0;
            foreach (object item in series)
            {
                index++;
                // A series with IsVisible false, or with a Visibility other than Visible, is
                // skipped; the points of the others are printed instead of drawn.
                if (Property(item, "IsVisible") is false || (Property(item, "Visibility") is object visibility && visibility.ToString() != "Visible"))
                    continue;
                string xPath = Property(item, "XMemberPath") as string ?? "X", yPath = Property(item, "YMemberPath") as string ?? "Y";
                var points = (Property(item, "ItemsSource") as IEnumerable)?.Cast<object>()
                    .Select(p => "(" + Number(Property(p, xPath)) + "," + Number(Property(p, yPath)) + ")").ToList();
                string seriesName = names.TryGetValue(item, out string n) ? n : Property(item, "Title") as string ?? "series" + index;
                screen.AppendLine("  " + seriesName + ": " + (points == null || points.Count == 0 ? "(no points)" : string.Join(" ", points)));
            }
        }

        static IEnumerable ChartSeries(Element element) => Property(element, "Series") as IEnumerable;

        static object Property(object owner, string name)
            => owner?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(owner);

        static string Number(object value)
            => value is IConvertible && !(value is string) ? Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("0.####", CultureInfo.InvariantCulture) : value?.ToString();

        static string ColorName(Color color)
            => typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Color) && (Color)f.GetValue(null) == color)
                .Select(f => f.Name).FirstOrDefault()
               ?? string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));

        static string OneLine(string text) => text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
    }
}
