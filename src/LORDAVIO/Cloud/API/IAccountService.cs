using System;

namespace LORDAVIO.Cloud.API
{
    /// <summary>
    /// A way to sign in to the cloud profile (email and password, ...).
    /// </summary>
    public interface IAccountService
    {
        void AuthenticateInCloud(Action<CloudResult> succeeded, Action<CloudResult> failed);
        void LinkAccount(Action<CloudResult> succeeded, Action<CloudResult> failed);
        string GetServiceId();
    }
}
