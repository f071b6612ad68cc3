using System;

namespace LORDAVIO.Cloud.API
{
    /// <summary>
    /// Service for Identity:Email+Password
    /// </summary>
    public class AccountEmailPassword : IAccountService
    {

        /// <summary>
        /// Kept in memory until SetCredentials or ResetPassword replaces them. AuthenticateInCloud
        /// and LinkAccount use both values; RemoveAccount uses only the email.
        /// </summary>
        string _email;
        string _password;

        /// <summary>
        /// Set the user's email and password
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="password">Password</param>
        public void SetCredentials(string email, string password)
        {
            _email = email;
            _password = password;
        }

        /// <summary>
        /// Request a password reset for the specified email
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="succeeded">Success callback</param>
        /// <param name="failed">Failure callback</param>
        public void ResetPassword(string email, Action succeeded, Action<CloudResult> failed)
        {
            // Every operation requires an existing authenticated session. Code 1000000 marks local
            // failures raised before any request is sent.
            if (!cxCloud.IsAuthenticated())
            {
                // failed must be non-null at this point.
                failed(new CloudResult(1000000, "Requires Authentication", null));
                return;
            }

            if (!string.IsNullOrEmpty(email))
            {
                // The reset address replaces the stored email, so later LinkAccount and
                // RemoveAccount calls use it.
                _email = email;
                cxCloud.GetBC().Client.AuthenticationService.ResetEmailPassword(email, (r, obj) => { if (succeeded != null) succeeded(); }, (s, reason, json, obj) =>
                {
                    failed(new CloudResult(reason, json, json));
                }, null);
            }
            else
            {
                if (failed != null)
                    failed(new CloudResult(1000000, "Must have a email string", null));
            }
        }

        /// <summary>
        /// Assert ownership of the authentication identity
        /// </summary>
        /// <param name="succeeded">Success callback</param>
        /// <param name="failed">Failure callback</param>
        public void AuthenticateInCloud(Action<CloudResult> succeeded, Action<CloudResult> failed)
        {
            if (!cxCloud.IsAuthenticated())
            {
                failed(new CloudResult(1000000, "Requires Authentication", null));
                return;
            }

            // false for forceCreate means no new profile is created if the email is not already
            // registered.
            cxCloud.GetBC().AuthenticateEmailPassword(_email, _password, false, (r, obj) => { succeeded(new CloudResult(r, null, 0)); }, (s, reason, json, obj) =>
            {
                failed(new CloudResult(reason, json, json));
            }, null);
        }



        /// <summary>
        /// Link this service to the current authenticated Identity.
        /// Will allow you to login using this account service.
        /// </summary>
        /// <param name="succeeded">Success callback</param>
        /// <param name="failed">Failure callback</param>
        public void LinkAccount(Action<CloudResult> succeeded, Action<CloudResult> failed)
        {
            if (!cxCloud.IsAuthenticated())
            {
                failed(new CloudResult(1000000, "Requires Authentication", null));
                return;
            }

            cxCloud.GetBC().IdentityService.AttachEmailIdentity(_email, _password, (r, obj) => { succeeded(new CloudResult(r, null, 0)); }, (s, reason, json, obj) =>
            {
                failed(new CloudResult(reason, json, json));
            }, null);
        }

        /// <summary>
        /// Remove the ability to login to the current Identity using this service
        /// </summary>
        /// <param name="succeeded">Success callback</param>
        /// <param name="failed">Failure callback</param>
        public void RemoveAccount(Action<CloudResult> succeeded, Action<CloudResult> failed)
        {
            if (!cxCloud.IsAuthenticated())
            {
                failed(new CloudResult(1000000, "Requires Authentication", null));
                return;
            }

            // true for continueAsAnonymous keeps the profile usable anonymously if this was its
            // last identity.
            cxCloud.GetBC().IdentityService.DetachEmailIdentity(_email, true, (r, obj) => { succeeded(new CloudResult(r, null, 0)); }, (s, reason, json, obj) =>
            {
                failed(new CloudResult(reason, json, json));
            }, null);
        }

        /// <summary>
        /// Get the unique service identifier for brainCloud
        /// </summary>
        /// <returns>The service identifier</returns>
        public string GetServiceId()
        {
            // Must match brainCloud's identity type name for email accounts.
            return "email";
        }
    }
}
