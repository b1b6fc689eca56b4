// Stand-in for the phone's screen and touch: shows the page on top as text and acts on the lines a user types.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Text
{
    public sealed partial class TextHost
    {
        // The screen the pages are laid out on (landscape, where the graph pages show their graphs).
        const double ScreenWidth = 800, ScreenHeight = 480;
        static readonly TimeSpan SettleTime = TimeSpan.FromMilliseconds(300), MaxSettleTime = TimeSpan.FromSeconds(2);

        readonly TextReader input;
        readonly TextWriter output;
        readonly object gate = new object();
        readonly List<string> dialogs = new List<string>();
        readonly List<Dialog> pending = new List<Dialog>();
        readonly ManualResetEventSlim screenShown = new ManualResetEventSlim();
        Application application;
        Thread uiThread;
        volatile bool ended;
        bool dirty;
        DateTime dirtySince, lastWork;

        public TextHost(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        public static TextHost Current { get; internal set; }

        internal Dispatcher Dispatcher { get; } = new Dispatcher();

        public bool Ended => ended;

        // What MainActivity does: show the application's main page, then start it.
        public void LoadApplication(Application application)
        {
            this.application = application;
            application.TopPageChanged = page =>
            {
                if (page != null)
                    Dispatcher.Post(() => page.AllocateSize(ScreenWidth, ScreenHeight));
                MarkDirty();
            };
            application.QuitRequested = () => ended = true;
            application.Load();
            application.SendStart();
            MarkDirty();
        }

        // The current thread becomes the UI thread; typed lines run on it until `quit`, the end of input or Application.Quit().
        public void Run()
        {
            AttachUiThread();
            MarkDirty();
            new Thread(ReadLines) { IsBackground = true, Name = "Input" }.Start();
            Pump();
        }

        // For tests: runs the application on a UI thread of its own.
        public static TextHost Start(Func<Application> createApplication, TextWriter output = null)
        {
            var host = new TextHost(TextReader.Null, output ?? TextWriter.Null);
            ExceptionDispatchInfo error = null;
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        Forms.Init(host);
                        host.LoadApplication(createApplication());
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                        host.ended = true;
                    }
                    started.Set();
                    host.Pump();
                }) { IsBackground = true, Name = "UI" };
                thread.Start();
                started.Wait();
            }
            error?.Throw();
            return host;
        }

        // Runs one command line on the UI thread; an error (unknown name, no dialog, ...) is printed and thrown.
        public void Execute(string line) => Invoke(() => RunLine(line, true));

        public T Invoke<T>(Func<T> function)
        {
            if (Dispatcher.IsUiThread)
                return function();
            T result = default(T);
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            Dispatcher.Post(() =>
            {
                try { result = function(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            while (!done.Wait(100))
                if (ended)
                    throw new InvalidOperationException("The application has ended.");
            error?.Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        // Evaluates the condition on the UI thread until it holds or the time is up.
        public bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!Invoke(condition))
            {
                if (watch.ElapsedMilliseconds >= timeoutMs)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public string Screen => Invoke(Render);

        public Page CurrentPage => Invoke(() => application?.TopPage);

        public IReadOnlyList<string> Dialogs
        {
            get { lock (gate) return dialogs.ToArray(); }
        }

        public string PendingDialog
        {
            get { lock (gate) return pending.LastOrDefault()?.Text; }
        }

        public void Stop()
        {
            ended = true;
            if (uiThread != null && uiThread != Thread.CurrentThread)
                uiThread.Join(2000);
        }

        // Shows an alert ("alert"), action sheet ("sheet"), prompt ("prompt") or file picker ("file"); completes with the
        // user's answer: the chosen button's text, the entered text or file path, or null when cancelled.
        public Task<string> ShowDialog(string kind, string title, string message, params string[] buttons)
        {
            var dialog = new Dialog(kind, title, message, buttons ?? new string[0]);
            lock (gate)
            {
                dialogs.Add(dialog.Text);
                pending.Add(dialog);
            }
            Print(">> " + dialog.Text);
            MarkDirty();
            return dialog.Answer.Task;
        }

        internal void AttachUiThread()
        {
            uiThread = Thread.CurrentThread;
            Dispatcher.AttachCurrentThread();
        }

        void ReadLines()
        {
            string line;
            screenShown.Wait();
            while (!ended && (line = input.ReadLine()) != null)
            {
                string command = line;
                screenShown.Reset();
                Dispatcher.Post(() => RunLine(command, false));
                screenShown.Wait();
            }
            ended = true;
        }

        // Runs the UI thread's queue; once it has been quiet for a while after a change, prints the screen.
        void Pump()
        {
            while (!ended)
            {
                if (Dispatcher.RunOne(20))
                    lastWork = DateTime.UtcNow;
                bool print;
                lock (gate)
                {
                    DateTime now = DateTime.UtcNow;
                    print = dirty && (now - lastWork >= SettleTime || now - dirtySince >= MaxSettleTime);
                    if (print)
                        dirty = false;
                }
                if (print && !ended)
                {
                    Print(Render() + Environment.NewLine);
                    screenShown.Set();
                }
            }
            screenShown.Set();
        }

        void MarkDirty()
        {
            lock (gate)
            {
                if (!dirty)
                    dirtySince = DateTime.UtcNow;
                dirty = true;
            }
        }

        void Print(string text)
        {
            lock (output)
            {
                output.WriteLine(text);
                output.Flush();
            }
        }

        sealed class Dialog
        {
            public Dialog(string kind, string title, string message, string[] buttons)
            {
                Kind = kind;
                Buttons = buttons;
                Text = kind + ": " + OneLine(title) + (message == null ? "" : " - " + OneLine(message))
                    + string.Concat(buttons.Select(b => " [" + b + "]"));
            }

            public string Kind { get; }
            public string[] Buttons { get; }
            public string Text { get; }
            public TaskCompletionSource<string> Answer { get; } = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
