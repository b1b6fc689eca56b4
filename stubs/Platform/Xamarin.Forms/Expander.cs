// Stand-in for Xamarin.Forms: Expander, a header that shows or hides its content when tapped.
namespace Xamarin.Forms
{
    [ContentProperty("Content")]
    public class Expander : Layout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
            propertyChanged: ScrollView.OnContentChanged);
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null,
            propertyChanged: ScrollView.OnContentChanged);
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false);

        public Expander()
        {
            // The toggle sits on the whole expander, so tapping the content also flips IsExpanded;
            // Xamarin.Forms puts it on the header.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
            GestureRecognizers.Add(tap);
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
    }
}
