using System;
using System.Runtime.InteropServices;
using System.Text;
using Bradaza.Net;

namespace Bradaza
{
    /// <summary>
    /// Static entry points for accounts and the session. Each request method builds its job, links
    /// it to an optional parent job id and pushes it on the main queue, returning the job so the
    /// caller can watch its result; -1 is the default parent id. The settings calls are
    /// synchronous native calls.
    /// </summary>
    public static class Auth
    {
        /// <summary>
        /// Success and None are the same value: the jobs report Success, the app tests for None,
        /// and both must read a good request as good.
        /// </summary>
        public enum AuthError
        {
            None,
            Success = None,
            InvalidEmailOrPassword,
            EmailNotRegistered,
            EmailInUse,
            UnknownError
        }

        public static LoginJob LoginWithBradazaId(string email, string password, int parentJobId = -1)
        {
            var requestJob = new LoginJob(email, password);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        public static ForgotPasswordJob ForgotPasswordForBradazaId(string email, int parentJobId = -1)
        {
            var requestJob = new ForgotPasswordJob(email);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Registers an account of the given kind ("email" or an external service); it does not
        /// sign in.
        /// </summary>
        public static RegisterRemoteJob RegisterRemote(string remoteType, string remoteId, string handle, string password, int parentJobId = -1)
        {
            var requestJob = new RegisterRemoteJob(remoteType, remoteId, handle, password);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        public static LogoutJob Logout(int parentJobId = -1)
        {
            var requestJob = new LogoutJob();
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        public static WhoAmIJob WhoAmI(int parentJobId = -1)
        {
            var requestJob = new WhoAmIJob();
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Signs a saved session in again; the id is the value part of GetCookie.
        /// </summary>
        public static RestoreSessionJob RestoreSession(string id, int parentJobId = -1)
        {
            var requestJob = new RestoreSessionJob(id);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        public static SetAppJob SetApp(ulong appId, string secret, int parentJobId = -1)
        {
            var requestJob = new SetAppJob(appId, secret);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Points the native net layer at the given base URL. Returns the native result.
        /// </summary>
        public static bool SetEnvironmentCustom(string uri)
        {
            return Core.Net.bradaza_net_set_environment_custom(uri);
        }

        /// <summary>
        /// The session cookie as "name=value", or an empty string when the native layer has none.
        /// The value is empty while signed out.
        /// </summary>
        public static string GetCookie()
        {
            IntPtr name = IntPtr.Zero;
            IntPtr value = IntPtr.Zero;
            Core.Net.bradaza_net_get_cookie(ref name, ref value);
            if (name == IntPtr.Zero)
            {
                return string.Empty;
            }
            return Marshal.PtrToStringUTF8(name) + "=" + (value == IntPtr.Zero ? "" : Marshal.PtrToStringUTF8(value));
        }

        /// <summary>
        /// The app id set by SetApp, as decimal text; empty when none is set.
        /// </summary>
        public static string GetAppId()
        {
            IntPtr appId = IntPtr.Zero;
            long len = 0;
            if (!Core.Net.bradaza_net_get_app_id(ref appId, ref len) || appId == IntPtr.Zero || len <= 0)
            {
                return string.Empty;
            }
            // Exactly len bytes are read; the native string need not be terminated.
            var bytes = new byte[len];
            Marshal.Copy(appId, bytes, 0, (int)len);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
