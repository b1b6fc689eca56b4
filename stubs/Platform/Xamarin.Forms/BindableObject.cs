// Stand-in for Xamarin.Forms: BindableObject and BindableProperty (values, change notification, inherited BindingContext).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isAttached)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            if (!Conversion.TryConvert(ref defaultValue, returnType))
                throw new ArgumentException($"Default value did not match return type. Property: {returnType} {declaringType.Name}.{propertyName}", nameof(defaultValue));
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.OnBindingContextChanged());

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        bool contextSetExplicitly;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (values.TryGetValue(property, out object value))
                return value;
            if (property.DefaultValueCreator == null)
                return property.DefaultValue;
            value = property.DefaultValueCreator(this);
            values[property] = value;
            return value;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
                contextSetExplicitly = true;
            if (bindings.TryGetValue(property, out BindingExpression expression)
                && (expression.Mode == BindingMode.OneWay || expression.Mode == BindingMode.OneTime))
                RemoveBinding(property);
            SetValueCore(property, value, false);
        }

        // Sets a value coming from a binding: keeps the binding and does not write back to its source.
        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true);

        void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (!Conversion.TryConvert(ref value, property.ReturnType))
            {
                if (!fromBinding)
                    Console.Error.WriteLine($"Warning: cannot convert '{value}' to {property.ReturnType.Name} for {property}");
                return;
            }
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            object old = GetValue(property);
            if (Equals(old, value))
                return;
            property.PropertyChanging?.Invoke(this, old, value);
            values[property] = value;
            if (!fromBinding && bindings.TryGetValue(property, out BindingExpression expression))
                expression.OnTargetChanged();
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            // Only a Binding is accepted and any other BindingBase throws NotSupportedException,
            // while Xamarin.Forms also takes bindings such as MultiBinding and TemplateBinding.
            var expression = new BindingExpression(binding as Binding ?? throw new NotSupportedException("Only Binding is supported."), this, targetProperty);
            bindings[targetProperty] = expression;
            expression.Apply(BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out BindingExpression expression))
            {
                expression.Detach();
                bindings.Remove(property);
            }
        }

        // Gives the bindable the context of its parent, unless its own BindingContext was set.
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable.contextSetExplicitly)
                bindable.SetValueCore(BindingContextProperty, value, true);
        }

        protected virtual void OnBindingContextChanged()
        {
            object context = BindingContext;
            foreach (BindingExpression expression in new List<BindingExpression>(bindings.Values))
                expression.Apply(context);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        // The text host shows the light theme.
        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark)
            => self.SetValue(targetProperty, light);

        /// <summary>
        /// dark is always ignored and light is set once, unlike Xamarin.Forms, which picks the
        /// value by the current app theme and switches it when the theme changes.
        /// </summary>
        public static void SetOnAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark)
            => self.SetValue(targetProperty, light);
    }
}
