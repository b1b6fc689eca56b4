// Stand-in for Xamarin.Forms: Application (MainPage, Resources, Properties kept in a file) and ResourceDictionary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class Application : Element
    {
        readonly List<Page> rootStack = new List<Page>();
        Page mainPage;
        Page shownPage;
        bool loaded;
        IDictionary<string, object> properties;

        public Application() => Current = this;

        public static Application Current { get; set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage != null)
                    mainPage.Parent = null;
                mainPage = value;
                rootStack.Clear();
                if (value != null)
                {
                    value.Parent = this;
                    rootStack.Add(value);
                }
                UpdateTopPage();
            }
        }

        // Kept in LocalApplicationData/<the application's assembly name>/Properties.json.
        public IDictionary<string, object> Properties => properties = properties ?? LoadProperties();

        /// <summary>
        /// The file is written before an already completed task is returned, whereas Xamarin.Forms
        /// writes the properties asynchronously.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PropertiesFile));
            File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(new Dictionary<string, object>(Properties)));
            return Task.CompletedTask;
        }

        // Asks the host to end the application.
        public void Quit() => QuitRequested?.Invoke();

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal Action<Page> TopPageChanged;
        internal Action QuitRequested;

        internal void SendStart() => OnStart();

        // The navigation stack on screen: the current Shell section's, or the main page with the pages pushed on it.
        internal List<Page> CurrentStack => mainPage is Shell shell ? shell.CurrentStack : rootStack;

        internal Page TopPage
        {
            get
            {
                List<Page> stack = CurrentStack;
                return stack.Count == 0 ? null : stack[stack.Count - 1];
            }
        }

        // The host shows the main page from now on.
        internal void Load()
        {
            loaded = true;
            UpdateTopPage();
        }

        internal void Push(Page page)
        {
            if (mainPage is Shell shell)
                shell.Push(page);
            else
            {
                page.Parent = this;
                rootStack.Add(page);
            }
            UpdateTopPage();
        }

        internal Page Pop()
        {
            List<Page> stack = CurrentStack;
            if (stack.Count < 2)
                return null;
            Page page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            UpdateTopPage();
            page.Parent = null;
            return page;
        }

        // Sends OnDisappearing to the page that left the top and OnAppearing to the one that came to it.
        internal void UpdateTopPage()
        {
            if (!loaded)
                return;
            Page top = TopPage;
            if (top == shownPage)
                return;
            Page old = shownPage;
            shownPage = top;
            old?.SendDisappearing();
            top?.SendAppearing();
            TopPageChanged?.Invoke(top);
        }

        string PropertiesFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            GetType().Assembly.GetName().Name, "Properties.json");

        IDictionary<string, object> LoadProperties()
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(PropertiesFile))
                return result;
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(PropertiesFile)))
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    result[property.Name] = FromJson(property.Value);
            return result;
        }

        /// <summary>
        /// Values come back only as string, bool, int, long or double, with arrays, objects and
        /// null giving null, so a double written as 2 returns as int 2; Xamarin.Forms restores each
        /// value with the type it was saved with.
        /// </summary>
        static object FromJson(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String: return value.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    if (value.TryGetInt32(out int number))
                        return number;
                    if (value.TryGetInt64(out long longNumber))
                        return longNumber;
                    return value.GetDouble();
                default: return null;
            }
        }
    }
}
