// Stand-in for the phone's touch: the typed commands (tap, set, pick, toggle, answer, back, quit) acting on named elements.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Platform.Text
{
    public sealed partial class TextHost
    {
        // Runs on the UI thread. Errors are printed; from Execute they are also thrown.
        void RunLine(string line, bool throwErrors)
        {
            try
            {
                RunCommand(line.Trim());
            }
            catch (ArgumentException e)
            {
                Print("error: " + e.Message);
                if (throwErrors)
                    throw;
            }
            catch (Exception e) when (!throwErrors)
            {
                Print("error: " + e);
            }
            finally
            {
                MarkDirty();
            }
        }

        void RunCommand(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            string value = space < 0 ? "" : rest.Substring(space + 1);
            switch (verb.ToLowerInvariant())
            {
                case "":
                    break;
                case "tap":
                    Tap(Find(rest));
                    break;
                case "set":
                    Set(Find(name), value);
                    break;
                case "pick":
                    Pick(Find(name) as Picker ?? throw new ArgumentException($"'{name}' is not a picker"), value);
                    break;
                case "toggle":
                    Tap(Find(rest) as CheckBox ?? throw new ArgumentException($"'{rest}' is not a check box"));
                    break;
                case "answer":
                    Answer(rest.Length == 0 ? null : rest);
                    break;
                case "back":
                    Back();
                    break;
                case "quit":
                    ended = true;
                    break;
                default:
                    throw new ArgumentException($"unknown command '{verb}' (tap, set, pick, toggle, answer, back, quit)");
            }
        }

        // A visible, enabled element of the page on top with this x:Name or StyleId.
        VisualElement Find(string name)
        {
            Page page = application?.TopPage ?? throw new ArgumentException("no page is shown");
            var names = FieldNames(page);
            var matches = Walk(page).Where(e => NameOf(e.Element, names) == name).ToList();
            if (matches.Count == 0)
                throw new ArgumentException($"no element named '{name}' on {page.GetType().Name}");
            var (element, visible) = matches.FirstOrDefault(m => m.Visible);
            if (element == null)
                throw new ArgumentException($"'{name}' is not visible");
            if (!(element is VisualElement visual))
                throw new ArgumentException($"'{name}' is not a view");
            // A disabled element is an error here, while a phone silently ignores a touch on it.
            if (!visual.IsEnabled)
                throw new ArgumentException($"'{name}' is disabled");
            return visual;
        }

        static void Tap(VisualElement element)
        {
            if (element is Button button)
            {
                button.SendClicked();
                return;
            }
            if (element is CheckBox checkBox)
            {
                checkBox.IsChecked = !checkBox.IsChecked;
                return;
            }
            // One tap fires every tap recognizer at once, even one whose NumberOfTapsRequired is
            // above one, which on a phone would wait for that many taps.
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0)
                throw new ArgumentException($"'{element.StyleId ?? element.GetType().Name}' cannot be tapped");
            foreach (TapGestureRecognizer tap in taps)
                tap.SendTapped((View)element);
        }

        static void Set(VisualElement element, string value)
        {
            switch (element)
            {
                case Entry entry:
                    entry.Text = value.Length > entry.MaxLength ? value.Substring(0, entry.MaxLength) : value;
                    break;
                case Stepper stepper:
                    stepper.Value = ParseNumber(value);
                    break;
                case Picker picker:
                    Pick(picker, value);
                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = bool.TryParse(value, out bool isChecked) ? isChecked : throw new ArgumentException($"'{value}' is not true or false");
                    break;
                default:
                    throw new ArgumentException($"a {element.GetType().Name} cannot be set");
            }
        }

        static void Pick(Picker picker, string value)
        {
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) || index < 0 || index >= picker.Items.Count)
                throw new ArgumentException($"'{value}' is not an item index (0 to {picker.Items.Count - 1})");
            picker.SelectedIndex = index;
        }

        static double ParseNumber(string value)
            => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                ? number : throw new ArgumentException($"'{value}' is not a number");

        // Answers the dialog on top: a button's text (alert, sheet), any text (prompt, file), or null to cancel.
        void Answer(string text)
        {
            Dialog dialog;
            lock (gate)
                dialog = pending.LastOrDefault();
            if (dialog == null)
                throw new ArgumentException("no dialog is open");
            if (text != null && (dialog.Kind == "alert" || dialog.Kind == "sheet"))
                text = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), text, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException($"the dialog has no button '{text}'");
            Close(dialog, text);
        }

        void Close(Dialog dialog, string answer)
        {
            lock (gate)
                pending.Remove(dialog);
            dialog.Answer.TrySetResult(answer);
        }

        // Android's back key: closes an open dialog, else asks the page, which is popped unless it handles the key.
        void Back()
        {
            Dialog dialog;
            lock (gate)
                dialog = pending.LastOrDefault();
            if (dialog != null)
            {
                Close(dialog, null);
                return;
            }
            Page page = application?.TopPage;
            if (page == null || page.SendBackButtonPressed())
                return;
            // With only one page left, back ends the host, as Android's back key leaves the app's
            // activity.
            if (application.CurrentStack.Count > 1)
                application.Pop();
            else
                ended = true;
        }
    }
}
