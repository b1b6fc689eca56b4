// Stand-in for Xamarin.Forms: Element, VisualElement, View, gesture recognizers and the element tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    // Names the property that receives an element's XAML content.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;

        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        readonly List<Element> children = new List<Element>();
        Element parent;

        public string StyleId { get; set; }

        // Setting the parent joins the element to the tree: it takes the parent's BindingContext unless it has its own.
        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                    return;
                parent?.children.Remove(this);
                parent = value;
                parent?.children.Add(this);
                SetInheritedBindingContext(this, parent?.BindingContext);
                OnPropertyChanged();
            }
        }

        internal IReadOnlyList<Element> LogicalChildren => children;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            object context = BindingContext;
            foreach (Element child in children.ToArray())
                SetInheritedBindingContext(child, context);
        }
    }

    // A collection whose items are children of its owner.
    sealed class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        internal ElementCollection(Element owner) => this.owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void SetItem(int index, T item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                item.Parent = null;
            base.ClearItems();
        }
    }

    public abstract class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);

        double width = -1, height = -1;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }

        // -1 until the platform lays the element out.
        public double Width => width;
        public double Height => height;

        // The platform's layout pass gives the element its size.
        internal void AllocateSize(double newWidth, double newHeight)
        {
            if (newWidth == width && newHeight == height)
                return;
            width = newWidth;
            height = newHeight;
            OnPropertyChanged(nameof(Width));
            OnPropertyChanged(nameof(Height));
            OnSizeAllocated(newWidth, newHeight);
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }
    }

    public abstract class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        /// <summary>
        /// Recognizers added to this plain list get no Parent, so they do not take the view's
        /// BindingContext; in Xamarin.Forms adding a recognizer to a view makes that view its
        /// parent.
        /// </summary>
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        /// <summary>
        /// Only the Tapped event fires here; the Xamarin.Forms recognizer also has Command and
        /// CommandParameter and runs the command on the same tap.
        /// </summary>
        internal void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }
}
