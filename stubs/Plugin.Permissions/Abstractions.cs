// Stand-in for Plugin.Permissions.Abstractions: the permissions the app asks for and their status.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
