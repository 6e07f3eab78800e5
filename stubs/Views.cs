// Stand-ins for Mono.Android's Android.Views and Android.Widget: views, view groups and widgets,
// layout inflation from the app's layout XML, surfaces whose canvas records its draw calls, touch
// events and the display.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        internal bool attached;

        public View(Context context)
        {
        }

        public View(Context context, IAttributeSet attrs)
        {
        }

        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        internal bool HasClick => Click != null;

        internal void PerformClick() => Click(this, EventArgs.Empty);

        /// <summary>
        /// Returns false even when Click handlers are set; Android's default handler consumes such
        /// touches and raises the click on release, which here only Host.Tap does.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public T FindViewById<T>(int id) where T : View => Tree().FirstOrDefault(v => v.Id == id) as T;

        internal virtual IEnumerable<View> Tree()
        {
            yield return this;
        }

        internal virtual void SetAttached(bool on)
        {
            attached = on;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class LayoutParams
        {
            public const int MatchParent = -1, WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                // The height is dropped, unlike Android, which keeps it in Height.
                Width = width;
            }

            public int Width { get; set; }
        }

        public void AddView(View child) => AddView(child, children.Count);

        /// <summary>
        /// A child that already has a parent is taken without complaint, whereas Android throws.
        /// </summary>
        public void AddView(View child, int index)
        {
            children.Insert(index, child);
            child.Parent = this;
            child.SetAttached(attached);
        }

        public void RemoveAllViews()
        {
            foreach (View child in children)
            {
                child.SetAttached(false);
                child.Parent = null;
            }
            children.Clear();
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        internal override IEnumerable<View> Tree() => base.Tree().Concat(children.ToList().SelectMany(c => c.Tree()));

        internal override void SetAttached(bool on)
        {
            base.SetAttached(on);
            foreach (View child in children)
            {
                child.SetAttached(on);
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private const string Android = "{http://schemas.android.com/apk/res/android}";
        private readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        /// <summary>Reads Resources/layout/NAME.xml beside the program.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            // The root is ignored, whereas Android adds the view to a root that is not null.
            string name = Host.ResourceName("Layout", resource);
            return Create(XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml")));
        }

        private View Create(XElement element)
        {
            View view = (View)Activator.CreateInstance(Host.ViewType(element.Name.LocalName), context, new AttributeSet());
            string id = (string)element.Attribute(Android + "id");
            if (id != null)
            {
                view.Id = Host.Resource("Id", id.Substring(id.IndexOf('/') + 1));
            }
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(element, "layout_width"), Size(element, "layout_height"));
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child));
            }
            return view;
        }

        private static int Size(XElement element, string name)
        {
            string value = (string)element.Attribute(Android + name) ?? "";
            // A "dp" suffix is stripped and the number taken as pixels with no density scaling,
            // and fill_parent falls through to WrapContent, though Android treats it as
            // MatchParent.
            return value == "match_parent" ? ViewGroup.LayoutParams.MatchParent
                : int.TryParse(value.TrimEnd('d', 'p'), out int size) ? size : ViewGroup.LayoutParams.WrapContent;
        }

        private class AttributeSet : IAttributeSet
        {
        }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        Canvas LockCanvas();
        void UnlockCanvasAndPost(Canvas canvas);
    }

    public class SurfaceView : View
    {
        private readonly Surface surface = new Surface();

        public SurfaceView(Context context) : base(context)
        {
        }

        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ISurfaceHolder Holder => surface;

        internal string LastFrame => surface.lastFrame;

        public void SetZOrderOnTop(bool onTop)
        {
        }

        internal override void SetAttached(bool on)
        {
            bool was = attached;
            base.SetAttached(on);
            surface.created |= on;
            foreach (ISurfaceHolderCallback callback in surface.callbacks.ToList())
            {
                // Only SurfaceCreated and SurfaceDestroyed are called; Android also calls
                // SurfaceChanged with the format and size after creation.
                if (on && !was)
                {
                    callback.SurfaceCreated(surface);
                }
                else if (!on && was)
                {
                    callback.SurfaceDestroyed(surface);
                }
            }
            // A surface stays usable until SurfaceDestroyed has returned.
            surface.created = on;
        }

        private class Surface : ISurfaceHolder
        {
            internal readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
            internal volatile bool created;

            internal volatile string lastFrame = "";

            public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);

            // A 60 Hz display: a canvas is handed out once a frame, and none while there is no surface.
            public Canvas LockCanvas()
            {
                Thread.Sleep(16);
                return created ? new Canvas() : null;
            }

            public void UnlockCanvasAndPost(Canvas canvas) => lastFrame = canvas.Calls.ToString();
        }
    }

    public enum MotionEventActions
    {
        Down,
        Up,
        Move
    }

    public class MotionEvent
    {
        private readonly float x;

        public MotionEvent(MotionEventActions action, float x)
        {
            Action = action;
            this.x = x;
        }

        public MotionEventActions Action { get; }

        public float GetX() => x;
    }

    public class WindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display
    {
        // A fixed phone screen.
        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 1920;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// Neither scroll view scrolls or intercepts touches here; Host hands events straight to the
    /// target view.
    /// </summary>
    public class HorizontalScrollView : ViewGroup
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageButton : View
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Text { get; set; }
    }
}
