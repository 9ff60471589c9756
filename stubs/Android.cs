/*
 * Stand-in for Mono.Android and the Android Support libraries: only the members the app calls.
 * The activities run on the stand-in device in Device.cs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Emulator;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        internal View Content;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// This stub always passes a null bundle, as Android does on a first start, so saved state
        /// is never restored.
        /// </summary>
        internal void Create() => OnCreate(null);

        public void SetContentView(int layoutResID) => Content = Device.Inflate(this, layoutResID);

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Content?.Find(id);
        }

        public void StartActivity(Intent intent) => Device.Start(intent);

        /// <summary>
        /// Empty in this stub: no transition animation is set, unlike Android.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>
        /// This stub always queues the action for a later turn, even when called on the UI thread,
        /// where Android runs it at once.
        /// </summary>
        public void RunOnUiThread(Action action) => Device.Post(action);

        public Context ApplicationContext => Application.Context;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait }

    public enum Permission { Granted }
}

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        internal readonly Type Component;
        internal readonly Android.Net.Uri Data;

        public Intent(Context packageContext, Type type) => Component = type;

        /// <summary>
        /// This stub ignores the action: any intent built this way goes to the device's browser
        /// line with its URI.
        /// </summary>
        public Intent(string action, Android.Net.Uri uri) => Data = uri;
    }
}

namespace Android.Content.Res
{
    /* The files under the app's Assets/, copied beside it by the build. */
    public class AssetManager
    {
        internal string PathOf(string name) => Path.Combine(AppContext.BaseDirectory, "Assets", name);
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    public class Typeface
    {
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            // As on a device, a missing font asset is an error.
            if (!File.Exists(mgr.PathOf(path)))
            {
                throw new FileNotFoundException("Font asset not found " + path);
            }
            return new Typeface();
        }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible, Invisible }

    public class View
    {
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public event EventHandler Click;
        internal ViewGroup Parent;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal virtual View Find(int id) => Id == id ? this : null;

        /* What the view shows, for the device's screen text. */
        internal virtual string Shows => "";
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal void Add(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(child => child.Find(id)).FirstOrDefault(view => view != null);
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; } = "";
        public Android.Graphics.Typeface Typeface { get; set; }
        internal override string Shows => " \"" + Text + "\"";
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public class ImageView : View
    {
        internal string Image;
        internal override string Shows => " image " + Image;
    }

    public class FrameLayout : ViewGroup
    {
    }

    public class LinearLayout : ViewGroup
    {
    }

    public enum ToastLength { Long }

    public class Toast
    {
        private readonly string text;

        private Toast(string text) => this.text = text;

        /// <summary>
        /// This stub ignores the duration.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Show("toast: " + text);
    }
}

namespace Android.Webkit
{
    /* Keeps the URL it is asked to load: no page is fetched or rendered. */
    public class WebView : View
    {
        internal string Url;

        public void LoadUrl(string url) => Url = url;

        internal override string Shows => " url " + Url;
    }
}
