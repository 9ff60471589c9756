/*
 * The stand-in device: one UI thread like Android's main looper, the launcher, the layout
 * inflater, taps, typing and the current screen as text. Only what the app's activities need.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Emulator
{
    public static class Device
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly Looper looper = new Looper();
        /* Toasts shown and pages opened in the browser since the last screen. */
        private static readonly List<string> shown = new List<string>();

        public static Activity Current { get; private set; }
        public static string DataDirectory { get; set; } = Path.Combine(Environment.CurrentDirectory, "device-data");

        /* What the launcher does: starts the activity whose [Activity] says MainLauncher. */
        public static void Launch(Assembly app)
        {
            Run(() =>
            {
                shown.Clear();
                Start(app.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            });
        }

        public static void Tap(string idName)
        {
            Run(() =>
            {
                View view = Find(idName);
                // Unlike Android, where a touch lands on whatever view is at a point, this device
                // clicks a view by its id. It clicks only when the view and every ancestor are
                // Visible, so a view under a hidden frame ignores the tap.
                if (IsShown(view))
                {
                    view.PerformClick();
                }
            });
        }

        public static void Type(string idName, string text) => Run(() => ((TextView)Find(idName)).Text = text);

        public static string Screen()
        {
            var screen = new StringBuilder();
            Run(() =>
            {
                var ids = Fields(Current.GetType().Assembly, "Id").ToDictionary(field => (int)field.GetValue(null), field => field.Name);
                string label = Current.GetType().GetCustomAttribute<ActivityAttribute>().Label.Replace("@string/", "");
                var strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml"));
                screen.AppendLine(Current.GetType().Name + " \"" + strings.Root.Elements("string").Single(s => (string)s.Attribute("name") == label).Value + "\"");
                Describe(screen, Current.Content, ids, "  ");
                shown.ForEach(line => screen.AppendLine(line));
                shown.Clear();
            });
            return screen.ToString();
        }

        internal static void Post(Action action) => looper.Post(state => action(), null);

        internal static void Show(string line) => shown.Add(line);

        /* An activity starts on a later turn of the UI thread; a page opens in the browser. */
        internal static void Start(Intent intent)
        {
            if (intent.Component != null)
            {
                // Unlike Android, the old activity is simply replaced as Current: nothing is
                // paused, stopped or kept on a back stack.
                Post(() => Start(intent.Component));
            }
            else
            {
                Show("browser: " + intent.Data);
            }
        }

        internal static View Inflate(Activity activity, int layoutResID)
        {
            Assembly app = activity.GetType().Assembly;
            string name = Fields(app, "Layout").Single(field => (int)field.GetValue(null) == layoutResID).Name;
            return Build(app, XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml")).Root);
        }

        private static void Start(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Create();
            Current = activity;
        }

        /* Posts the action to the UI thread, waits until that thread is idle and hands on its crash. */
        private static void Run(Action action)
        {
            Post(action);
            for (DateTime until = DateTime.UtcNow.AddSeconds(30); !looper.Idle; Thread.Sleep(10))
            {
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("the app is still busy");
                }
            }
            Exception error = Interlocked.Exchange(ref looper.Error, null);
            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }
        }

        private static View Find(string idName) => Current.FindViewById<View>(IdOf(Current.GetType().Assembly, idName)) ?? throw new ArgumentException("no view " + idName + " on this screen");

        private static bool IsShown(View view) => view == null || (view.Visibility == ViewStates.Visible && IsShown(view.Parent));

        private static FieldInfo[] Fields(Assembly app, string kind) => app.GetTypes().Single(type => type.Name == kind && type.DeclaringType?.Name == "Resource").GetFields();

        private static int IdOf(Assembly app, string name)
        {
            FieldInfo field = Fields(app, "Id").SingleOrDefault(f => f.Name == name) ?? throw new ArgumentException("no id " + name);
            return (int)field.GetValue(null);
        }

        /* A view for the element's tag, with its id, its text and its children. */
        private static View Build(Assembly app, XElement element)
        {
            string tag = element.Name.LocalName;
            // Only the id and text attributes are read. Android would also apply others, such as
            // visibility, so every view built here starts Visible whatever the layout says.
            Type type = typeof(View).Assembly.GetType("Android.Widget." + tag) ?? typeof(View).Assembly.GetType("Android.Webkit." + tag) ?? throw new InvalidOperationException("no view " + tag);
            var view = (View)Activator.CreateInstance(type);
            string id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = IdOf(app, id.Replace("@+id/", ""));
            }
            if (view is TextView text)
            {
                text.Text = (string)element.Attribute(android + "text") ?? "";
            }
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).Add(Build(app, child));
            }
            return view;
        }

        private static void Describe(StringBuilder screen, View view, Dictionary<int, string> ids, string indent)
        {
            if (ids.TryGetValue(view.Id, out string name))
            {
                screen.AppendLine(indent + name + " " + view.Visibility.ToString().ToLower() + view.Shows);
                indent += "  ";
            }
            foreach (View child in (view as ViewGroup)?.Children ?? new List<View>())
            {
                Describe(screen, child, ids, indent);
            }
        }

        /* Android's main looper: one thread running a queue. An async void handler started on it
         * counts as running until it ends, and its awaits come back to this thread. */
        private sealed class Looper : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
            private int busy;
            internal Exception Error;

            internal Looper() => new Thread(Loop) { IsBackground = true, Name = "UI" }.Start();

            internal bool Idle => Volatile.Read(ref busy) == 0;

            private void Loop()
            {
                SetSynchronizationContext(this);
                foreach ((SendOrPostCallback callback, object state) in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        // Unlike Android, where an uncaught exception on the main thread ends the
                        // app, this loop keeps running. It keeps only the first exception, which
                        // the next Run rethrows to its caller.
                        Interlocked.CompareExchange(ref Error, e, null);
                    }
                    OperationCompleted();
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                OperationStarted();
                queue.Add((d, state));
            }

            public override void OperationStarted() => Interlocked.Increment(ref busy);

            public override void OperationCompleted() => Interlocked.Decrement(ref busy);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
