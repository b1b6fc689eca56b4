// Stand-in for Xamarin.Forms: layouts (Grid, StackLayout, AbsoluteLayout, ScrollView, ContentView, Frame).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    /// <summary>
    /// No layout pass runs in this stub. Children are never measured or arranged, so Padding,
    /// IsClippedToBounds, layout options and grid or absolute-layout attachments are only stored,
    /// unlike in Xamarin.Forms.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() => Children = CreateChildren();

        public IList<T> Children { get; }

        internal virtual IList<T> CreateChildren() => new ElementCollection<T>(this);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        public new IGridList<View> Children => (IGridList<View>)base.Children;

        RowDefinitionCollection rowDefinitions;
        ColumnDefinitionCollection columnDefinitions;

        // Row and column definitions take the grid's BindingContext (their sizes may be bound).
        public RowDefinitionCollection RowDefinitions
        {
            get => rowDefinitions;
            set { rowDefinitions = value; value.Owner = this; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get => columnDefinitions;
            set { columnDefinitions = value; value.Owner = this; }
        }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        internal override IList<View> CreateChildren() => new GridList(this);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            rowDefinitions?.Inherit(BindingContext);
            columnDefinitions?.Inherit(BindingContext);
        }

        sealed class GridList : Collection<View>, IGridList<View>
        {
            public GridList(Grid owner) : base(new ElementCollection<View>(owner))
            {
            }

            /// <summary>
            /// A negative left or top is accepted here; Xamarin.Forms throws
            /// ArgumentOutOfRangeException for it.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetRow(view, top);
                SetColumn(view, left);
                Add(view);
            }

            /// <summary>
            /// No bounds are checked here, so right &lt;= left or bottom &lt;= top gives a span of
            /// zero or less (left 2, right 2 gives ColumnSpan 0). Xamarin.Forms throws
            /// ArgumentOutOfRangeException for those and for a negative left or top.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetRow(view, top);
                SetColumn(view, left);
                SetRowSpan(view, bottom - top);
                SetColumnSpan(view, right - left);
                Add(view);
            }
        }
    }

    public abstract class DefinitionCollection<T> : Collection<T> where T : BindableObject
    {
        Grid owner;

        internal Grid Owner
        {
            set { owner = value; Inherit(value.BindingContext); }
        }

        internal void Inherit(object context)
        {
            foreach (T item in this)
                BindableObject.SetInheritedBindingContext(item, context);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (owner != null)
                BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
        }
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: OnContentChanged);
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        // Moves a content property's old value out of the tree and the new one into it.
        internal static void OnContentChanged(BindableObject owner, object oldValue, object newValue)
        {
            if (oldValue is Element oldElement && oldElement.Parent == owner)
                oldElement.Parent = null;
            if (newValue is Element newElement)
                newElement.Parent = (Element)owner;
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: ScrollView.OnContentChanged);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }
}
