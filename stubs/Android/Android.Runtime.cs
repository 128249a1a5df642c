// Stand-in for Android.Runtime: the resource ids of Resource.Designer.cs are final as compiled,
// so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
