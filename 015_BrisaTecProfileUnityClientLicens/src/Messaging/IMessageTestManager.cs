/*
 * Disposable contract for publishing counted batches of license login, logout and status requests;
 * the logout count defaults to one.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
    internal interface IMessageTestManager : IDisposable
    {
        void PublishLicenseLoginRequest(Int32 count);
        void PublishLicenseLogoutRequest(Int32 howMany = 1);
        void UserStatus(Int32 count);
    }
}
