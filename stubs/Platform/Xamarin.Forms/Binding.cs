// Stand-in for Xamarin.Forms: Binding, BindingBase, IValueConverter and the expression that joins a source path to a property.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Has no FallbackValue or TargetNullValue, which Xamarin.Forms' BindingBase has, so no binding
    /// here can supply either.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        // Reads the binding's value from a source object, as a picker reads its items' display text.
        internal bool TryEvaluate(object source, Type targetType, out object value)
        {
            if (!BindingExpression.TryGetPath(source, BindingExpression.SplitPath(Path), out value))
                return false;
            value = BindingExpression.ConvertFromSource(this, value, targetType);
            return true;
        }
    }

    // A binding set on one property of one object: follows the source path's PropertyChanged and writes back in TwoWay modes.
    sealed class BindingExpression
    {
        readonly Binding binding;
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly string[] parts;
        readonly List<Subscription> subscriptions = new List<Subscription>();
        object root;
        bool applying;
        bool detached;

        internal BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            parts = SplitPath(binding.Path);
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }

        internal BindingMode Mode { get; }

        internal void Apply(object context)
        {
            root = binding.Source ?? context;
            Subscribe();
            if (Mode == BindingMode.OneWayToSource)
                OnTargetChanged();
            else
                ApplyToTarget();
        }

        internal void Detach()
        {
            detached = true;
            Unsubscribe();
            root = null;
        }

        // Target value changed (not by this binding): write it to the source in TwoWay and OneWayToSource modes.
        internal void OnTargetChanged()
        {
            if (applying || detached || parts.Length == 0 || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
                return;
            object owner = root;
            for (int i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = GetProperty(owner.GetType(), parts[i])?.GetValue(owner);
            PropertyInfo info = owner == null ? null : GetProperty(owner.GetType(), parts[parts.Length - 1]);
            if (info == null || info.SetMethod == null || !info.SetMethod.IsPublic)
                return;
            object value = target.GetValue(property);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, info.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!Conversion.TryConvert(ref value, info.PropertyType))
                return;
            applying = true;
            try { info.SetValue(owner, value); }
            finally { applying = false; }
        }

        void ApplyToTarget()
        {
            if (detached || applying)
                return;
            // A path that cannot be read gives the property's default value, where Xamarin.Forms
            // would give the binding's FallbackValue when one is set.
            object value = TryGetPath(root, parts, out object sourceValue)
                ? ConvertFromSource(binding, sourceValue, property.ReturnType)
                : property.DefaultValue;
            applying = true;
            try { target.SetValueFromBinding(property, value); }
            finally { applying = false; }
        }

        void OnSourceChanged()
        {
            Dispatcher dispatcher = Dispatcher.Current;
            if (dispatcher != null && !dispatcher.IsUiThread)
                dispatcher.Post(Refresh);
            else
                Refresh();
        }

        void Refresh()
        {
            if (detached)
                return;
            Subscribe();
            ApplyToTarget();
        }

        void Subscribe()
        {
            Unsubscribe();
            if (Mode == BindingMode.OneTime || Mode == BindingMode.OneWayToSource)
                return;
            object current = root;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged source)
                    subscriptions.Add(new Subscription(this, source, parts[i]));
                current = i < parts.Length - 1 ? GetProperty(current.GetType(), parts[i])?.GetValue(current) : null;
            }
        }

        void Unsubscribe()
        {
            foreach (Subscription subscription in subscriptions)
                subscription.Dispose();
            subscriptions.Clear();
        }

        internal static string[] SplitPath(string path)
        {
            path = path?.Trim();
            if (string.IsNullOrEmpty(path) || path == ".")
                return new string[0];
            // The path is split only at dots, so an indexer path such as Items[0] looks for a
            // property named Items[0] and fails, whereas Xamarin.Forms binding paths support
            // indexers.
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = parts[i].Trim();
            return parts;
        }

        internal static bool TryGetPath(object source, string[] parts, out object value)
        {
            value = source;
            if (source == null)
                return false;
            foreach (string part in parts)
            {
                if (value == null)
                    return false;
                PropertyInfo info = GetProperty(value.GetType(), part);
                if (info == null)
                    return false;
                value = info.GetValue(value);
            }
            return true;
        }

        internal static object ConvertFromSource(Binding binding, object value, Type targetType)
        {
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, targetType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null && (targetType == typeof(string) || targetType == typeof(object)))
                value = string.Format(binding.StringFormat, value);
            return value;
        }

        static PropertyInfo GetProperty(Type type, string name)
        {
            try
            {
                return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            }
            catch (AmbiguousMatchException)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    PropertyInfo info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (info != null)
                        return info;
                }
                return null;
            }
        }

        // Listens to one source object without keeping the binding (and so its view) alive.
        sealed class Subscription : IDisposable
        {
            readonly WeakReference<BindingExpression> owner;
            readonly INotifyPropertyChanged source;
            readonly string name;

            public Subscription(BindingExpression owner, INotifyPropertyChanged source, string name)
            {
                this.owner = new WeakReference<BindingExpression>(owner);
                this.source = source;
                this.name = name;
                source.PropertyChanged += OnPropertyChanged;
            }

            void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != name)
                    return;
                if (owner.TryGetTarget(out BindingExpression expression))
                    expression.OnSourceChanged();
                else
                    Dispose();
            }

            public void Dispose() => source.PropertyChanged -= OnPropertyChanged;
        }
    }

    // Value conversions applied when a value is set on a bindable property or flows through a binding.
    static class Conversion
    {
        internal static bool TryConvert(ref object value, Type type)
        {
            if (value == null)
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return true;
            try
            {
                if (type == typeof(string))
                {
                    value = value.ToString();
                    return true;
                }
                if (type.IsEnum)
                {
                    value = value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
                    return true;
                }
                MethodInfo implicitOperator = FindImplicitOperator(type, value);
                if (implicitOperator != null)
                {
                    Type parameter = implicitOperator.GetParameters()[0].ParameterType;
                    object argument = parameter.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, parameter, CultureInfo.InvariantCulture);
                    value = implicitOperator.Invoke(null, new[] { argument });
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    value = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
            return false;
        }

        static MethodInfo FindImplicitOperator(Type type, object value)
        {
            MethodInfo convertible = null;
            foreach (Type owner in new[] { type, value.GetType() })
                foreach (MethodInfo method in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (method.Name != "op_Implicit" || method.ReturnType != type)
                        continue;
                    Type parameter = method.GetParameters()[0].ParameterType;
                    if (parameter.IsInstanceOfType(value))
                        return method;
                    if (value is IConvertible && parameter.IsPrimitive && !(value is string))
                        convertible = convertible ?? method;
                }
            return convertible;
        }
    }
}
