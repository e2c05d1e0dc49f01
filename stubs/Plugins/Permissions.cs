// Stand-in for Plugin.Permissions: the OS prompt. A permission is granted only once a request answered it;
// the answer is Granted unless a test puts another status in Answers.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Storage, Camera }

    public enum PermissionStatus { Unknown, Denied, Granted }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static PermissionsPrompt Current { get; } = new PermissionsPrompt();
    }

    public class PermissionsPrompt
    {
        // What the person at the prompt answers; a permission not listed is granted.
        public Dictionary<Permission, PermissionStatus> Answers { get; } = new Dictionary<Permission, PermissionStatus>();
        // What the phone has recorded so far; empty on a fresh phone.
        public Dictionary<Permission, PermissionStatus> Statuses { get; } = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            // The prompt answers later, as the phone's dialog would.
            await Task.Yield();
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var p in permissions)
                results[p] = Statuses[p] = Answers.TryGetValue(p, out var answer) ? answer : PermissionStatus.Granted;
            return results;
        }
    }
}
