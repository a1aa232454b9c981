// Stand-in for Plugin.Permissions' CrossPermissions: the device's permission prompts, answered by the host.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    /// <summary>
    /// Every permission is granted unless the host sets another status for it in Statuses; a
    /// request answers with the same status, as a user who keeps their choice.
    /// </summary>
    public class PermissionsImplementation
    {
        public Dictionary<Permission, PermissionStatus> Statuses { get; } = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                results[permission] = StatusOf(permission);
            return Task.FromResult(results);
        }

        private PermissionStatus StatusOf(Permission permission)
        {
            lock (Statuses)
                return Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
        }
    }
}
