// Stand-in for Plugin.Permissions: the phone's runtime permissions. The first request of a permission
// asks the person (a Phone.Dialog confirm with Permitir/Denegar); the answer is remembered for the
// rest of the run, and a grant is kept by the phone (a file beside the app's storage) for later runs,
// as Android keeps it. Until answered, a permission is Denied, as Android reports it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Phone;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        readonly object gate = new object();
        readonly Dictionary<Permission, PermissionStatus> answered = new Dictionary<Permission, PermissionStatus>();
        readonly Dictionary<Permission, Request> pending = new Dictionary<Permission, Request>();

        /// <summary>The phone's record of the permissions the person granted the app.</summary>
        static string GrantsFile => Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".permissions");

        PermissionsImplementation()
        {
            if (File.Exists(GrantsFile))
            {
                foreach (var line in File.ReadAllLines(GrantsFile))
                {
                    if (Enum.TryParse(line, out Permission permission)) answered[permission] = PermissionStatus.Granted;
                }
            }
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (gate)
            {
                return Task.FromResult(answered.TryGetValue(permission, out PermissionStatus status) ? status : PermissionStatus.Denied);
            }
        }

        /// <summary>Asks for each permission not answered yet, one dialog after another.</summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = await Ask(permission);
            }
            return results;
        }

#if NET
        /// <summary>The activity's permission result: completes the pending request of each
        /// permission it answers.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                Permission? permission = FromAndroidName(permissions[i]);
                if (permission.HasValue)
                {
                    Answer(permission.Value, grantResults[i] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
                }
            }
        }

        static Permission? FromAndroidName(string name)
        {
            switch (name)
            {
                case "android.permission.CAMERA":
                    return Permission.Camera;
                case "android.permission.READ_EXTERNAL_STORAGE":
                case "android.permission.WRITE_EXTERNAL_STORAGE":
                    return Permission.Storage;
                default:
                    return null;
            }
        }
#endif

        Task<PermissionStatus> Ask(Permission permission)
        {
            Request request;
            lock (gate)
            {
                if (answered.TryGetValue(permission, out PermissionStatus status))
                {
                    return Task.FromResult(status);
                }
                if (pending.TryGetValue(permission, out request))
                {
                    return request.Answer.Task;
                }
                request = new Request();
                request.Dialog = new Dialog
                {
                    Kind = "confirm",
                    Message = "¿Permitir que la aplicación acceda a " + Describe(permission) + "?",
                };
                request.Dialog.Options.Add("Permitir");
                request.Dialog.Options.Add("Denegar");
                request.Dialog.OnPick = i => Answer(permission, i == 0 ? PermissionStatus.Granted : PermissionStatus.Denied);
                request.Dialog.OnCancel = () => Answer(permission, PermissionStatus.Denied);
                pending[permission] = request;
            }
            Dialogs.Show(request.Dialog);
            return request.Answer.Task;
        }

        void Answer(Permission permission, PermissionStatus status)
        {
            Request request;
            lock (gate)
            {
                answered[permission] = status;
                File.WriteAllLines(GrantsFile, answered.Where(a => a.Value == PermissionStatus.Granted).Select(a => a.Key.ToString()));
                if (!pending.TryGetValue(permission, out request))
                {
                    return;
                }
                pending.Remove(permission);
            }
            request.Dialog.Close();
            request.Answer.TrySetResult(status);
        }

        static string Describe(Permission permission)
        {
            switch (permission)
            {
                case Permission.Camera:
                    return "la cámara";
                default:
                    return "fotos, contenido multimedia y archivos del dispositivo";
            }
        }

        class Request
        {
            public Dialog Dialog;
            public readonly TaskCompletionSource<PermissionStatus> Answer = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
