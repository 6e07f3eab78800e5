// Stand-in for the phone's system: it starts the app's launcher activity, keeps the back stack and
// the running services, resolves the app's resource ids, delivers the user's taps and drags to the
// top screen, reads back what a surface last drew, and shuts the app down.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class Host
    {
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        private static Assembly app;

        public static Activity Top => stack.LastOrDefault();

        /// <summary>Starts the app with its launcher activity, as a tap on its icon does.</summary>
        public static void Start(Type launcher)
        {
            app = launcher.Assembly;
            Push(launcher, null);
        }

        internal static void Push(Type type, Bundle savedInstanceState)
        {
            Activity below = Top;
            below?.OnPause();
            Activity activity = (Activity)Activator.CreateInstance(type);
            stack.Add(activity);
            activity.OnCreate(savedInstanceState);
            activity.OnResume();
            // A screen that is covered is stopped: its surfaces go until it shows again.
            below?.content?.SetAttached(false);
        }

        internal static void Finish(Activity activity)
        {
            activity.OnPause();
            activity.OnDestroy();
            stack.Remove(activity);
            Top?.content?.SetAttached(true);
            Top?.OnResume();
        }

        internal static void Recreate(Activity activity)
        {
            activity.OnPause();
            activity.OnDestroy();
            int i = stack.IndexOf(activity);
            Activity created = (Activity)Activator.CreateInstance(activity.GetType());
            stack[i] = created;
            created.OnCreate(new Bundle());
            created.OnResume();
        }

        internal static void StartService(Type type)
        {
            if (!services.ContainsKey(type))
            {
                Service service = (Service)Activator.CreateInstance(type);
                services[type] = service;
                service.OnCreate();
            }
        }

        /// <summary>Ends the app: every activity is destroyed, then every service.</summary>
        public static void Shutdown()
        {
            while (stack.Count > 0)
            {
                Top.OnPause();
                Top.OnDestroy();
                stack.RemoveAt(stack.Count - 1);
            }
            foreach (Service service in services.Values)
            {
                service.OnDestroy();
            }
            services.Clear();
            Handler.Reset();
        }

        public static void Back() => Top.OnBackPressed();

        /// <summary>A click on a view that has Click handlers, else a touch down and up at x.</summary>
        public static void Tap(string id, int n = 0, float x = 0)
        {
            View view = Find(id, n);
            if (view.HasClick)
            {
                view.PerformClick();
                return;
            }
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, x));
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, x));
        }

        /// <summary>Down at x1, held 500 ms, moved to x2, up.</summary>
        public static void Drag(string id, int n, float x1, float x2)
        {
            View view = Find(id, n);
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, x1));
            Thread.Sleep(500);
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Move, x2));
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, x2));
        }

        /// <summary>The draw calls of the last frame that the surface posted.</summary>
        public static string Show(string id, int n = 0) => ((SurfaceView)Find(id, n)).LastFrame;

        private static View Find(string id, int n)
        {
            int value = Resource("Id", id);
            return Top.content.Tree().Where(v => v.Id == value).ElementAt(n);
        }

        internal static int Resource(string kind, string name) =>
            (int)ResourceClass(kind).GetField(name).GetRawConstantValue();

        internal static string ResourceName(string kind, int value) =>
            ResourceClass(kind).GetFields().First(f => (int)f.GetRawConstantValue() == value).Name;

        private static Type ResourceClass(string kind) =>
            app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null).GetNestedType(kind);

        /// <summary>The class a layout element names: the app's own by its full name, else a widget.</summary>
        internal static Type ViewType(string name) =>
            name.Contains('.') ? app.GetType(name, true) : typeof(View).Assembly.GetType("Android.Widget." + name, true);
    }
}
