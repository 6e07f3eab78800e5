// Stand-ins for Mono.Android's Java.Lang (the base of Java-backed objects, and Runnable),
// Android.Runtime and Android.Util.
namespace Java.Lang
{
    public class Object
    {
    }

    public interface IRunnable
    {
        void Run();
    }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : System.Attribute
    {
    }

    public static class ResourceIdManager
    {
        // The ids are constants here, so there is nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
