/*
 * Supplies fixed connection settings for the client: a license code plus server address, user name
 * and password, all set in the constructor and read through the connection settings interface.
 */
using System.Security;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Pilot.Xps.Connection;

namespace Pilot.Xps.Client
{
    internal class AppSettings : IConnectionSettings
    {
        public AppSettings()
        {
            LicenseCode = 100;
            ConnectionParams = new ConnectionParams
            {
                Server = "http://localhost:5545/bim",
                UserName = "demo.user",
                Password = SecureStringEx.ConvertToSecureString("<password>")
            };
        }

        #region Implementation of IConnectionSettings

        /// <summary>
        /// Has no setter, so the value given in the constructor stays for the object's lifetime.
        /// </summary>
        public int LicenseCode { get; }

        /// <summary>
        /// Settable, so callers may replace the parameters after construction.
        /// </summary>
        public ConnectionParams ConnectionParams { get; set; }

        #endregion Implementation of IConnectionSettings
    }
}
