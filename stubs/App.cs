// Stand-in for Mono.Android's Android.App and Android.Content: contexts, activities and services,
// whose lifecycles the Host (the phone's system) drives.
using System;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public Context ApplicationContext => Android.App.Application.Instance;

        /// <summary>
        /// Any name but the layout inflater gives null in this stub, where Android returns the
        /// matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new LayoutInflater(this) : null;

        public void StartActivity(Type type) => Android.App.Host.Push(type, null);

        public void StartService(Intent service) => Android.App.Host.StartService(service.Type);
    }

    public class Intent
    {
        internal readonly Type Type;

        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified,
        Portrait
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public class Application : Context
    {
        internal static readonly Application Instance = new Application();
    }

    public class Activity : Context
    {
        internal View content;

        public WindowManager WindowManager { get; } = new WindowManager();

        /// <summary>
        /// Nothing checks that an override calls this base, unlike Android, which throws when it is
        /// skipped.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnDestroy()
        {
            // Its surfaces go with it.
            content?.SetAttached(false);
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Finish and StartActivity complete the lifecycle change before returning, whereas Android
        /// performs it later.
        /// </summary>
        public void Finish() => Host.Finish(this);

        /// <summary>
        /// The new instance gets an empty Bundle, while Android passes it the state the old one
        /// saved.
        /// </summary>
        public void Recreate() => Host.Recreate(this);

        public void SetContentView(int layoutResID)
        {
            content?.SetAttached(false);
            content = new LayoutInflater(this).Inflate(layoutResID, null);
            content.SetAttached(true);
        }

        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }
}
