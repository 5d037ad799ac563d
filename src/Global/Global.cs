/*
 * Holds process-wide client state, the signed-in user's id and the main window, and answers
 * licence and permission checks through the server in ServerProvider.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.ServerCluster.License;

namespace PELDEBEX.Client.Global
{
    public static class Global
    {
        public static Guid LoginUserId { get; set; }
        public static Form FrmMain { get; set; }

        /// <summary>
        /// Whether the licence covers the feature.
        /// </summary>
        public static bool IsEnabled(ClientFeatureType feature)
        {
            return ServerProvider.Server.License.IsLicensed(feature);
        }
    }

    public static class Administration
    {
        /// <summary>
        /// Whether the signed-in user has the permission.
        /// </summary>
        public static bool IsAllowed(Permission permission)
        {
            UserItem user = UserDB.UserFromUserId(Global.LoginUserId);
            // The user is read from the server on every call; permissions match by the enum's
            // name, so Permission.AllowDeleteItems needs that exact, case-sensitive string in the
            // user's list.
            return user != null && user.Permissions.Contains(permission.ToString());
        }
    }
}
