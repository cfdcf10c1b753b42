// Stand-in for the licence server behind the connector's activation. The real server cannot be
// reached from here, so this one confirms no activation code: every request is refused.
using System;

namespace LicenseServer
{
    /// <summary>
    /// What the licence server grants for an activation code.
    /// </summary>
    public enum LicenseGrant
    {
        None,
        Trial,
        Full
    }

    /// <summary>
    /// Asks the licence server to confirm an activation code for a product on a host.
    /// </summary>
    public static class LicenseClient
    {
        /// <summary>
        /// Always refuses: grant None, no expiry, and the refusal message.
        /// </summary>
        /// <returns>true when the server confirms the code; never, here</returns>
        public static bool Confirm(string productId, string hostId, string activationCode,
                                   out LicenseGrant grant, out DateTime expires, out string message)
        {
            grant = LicenseGrant.None;
            expires = DateTime.MinValue;
            message = "The activation could not be confirmed by the licence server.";
            return false;
        }
    }
}
