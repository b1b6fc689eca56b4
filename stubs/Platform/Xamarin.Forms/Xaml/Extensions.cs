// Stand-in for Xamarin.Forms: Xaml.Extensions.LoadFromXaml and NameScopeExtensions.FindByName, called by the generated InitializeComponent.
using System;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        // Builds the embedded XAML whose x:Class is callingType onto view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)XamlLoader.FindByName(element, name);
        }
    }
}
