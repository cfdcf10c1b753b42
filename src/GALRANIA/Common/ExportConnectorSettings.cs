using System;
using System.IO;
using LicenseServer;

namespace GALRANIA.Common
{
    /// <summary>
    /// The connector's activation on this host: the activation code and what the licence server
    /// granted for it, kept in the connector's data folder. Until the server confirms a code the
    /// connector runs in demonstration mode.
    /// </summary>
    internal class ExportConnectorSettings
    {
        #region Fields
        private static ExportConnectorSettings m_Instance;

        private readonly string m_StringId;
        private readonly string m_FileName;
        private readonly string m_ExpressId;
        private readonly bool m_ExpressActivated;
        private LicenseGrant m_Grant = LicenseGrant.None;
        private DateTime m_Expires = DateTime.MinValue;
        private string m_ServerMessage = string.Empty;

        internal string ActivationCode = string.Empty;
        #endregion

        #region Events
        /// <summary>
        /// Raised when an activation succeeds.
        /// </summary>
        internal static event EventHandler Activated;

        /// <summary>
        /// Raised when a trial is found expired.
        /// </summary>
        internal static event EventHandler Expired;
        #endregion

        #region Constructors
        private ExportConnectorSettings(string stringId, string serialNumber, int licenseLevel)
        {
            m_StringId = stringId;
            m_ExpressId = serialNumber;
            m_ExpressActivated = (0 < licenseLevel);
            m_FileName = Path.Combine(Utilities.GetSpecialName(Utilities.SpecialName.ConnectorDataDirectory, stringId),
                                      "Activation");
            if (File.Exists(m_FileName))
            {
                using (Deserializer reader = new Deserializer(File.OpenRead(m_FileName)))
                {
                    try
                    {
                        ActivationCode = reader.ReadString();
                        m_Grant = (LicenseGrant)Enum.Parse(typeof(LicenseGrant), reader.ReadString());
                        m_Expires = reader.ReadDate();
                    }
                    catch (Exception)
                    {
                        // Unreadable activation data counts as no activation.
                        ActivationCode = string.Empty;
                        m_Grant = LicenseGrant.None;
                    }
                }
            }
        }
        #endregion

        #region Properties
        internal static ExportConnectorSettings Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// The host's serial number.
        /// </summary>
        internal string ExpressId
        {
            get { return m_ExpressId; }
        }

        /// <summary>
        /// True when the host itself is licensed.
        /// </summary>
        internal bool ExpressActivated
        {
            get { return m_ExpressActivated; }
        }

        internal bool IsActivated
        {
            get { return (LicenseGrant.Full == m_Grant) || (IsExpiring && !IsExpired); }
        }

        /// <summary>
        /// True for a trial activation.
        /// </summary>
        internal bool IsExpiring
        {
            get { return LicenseGrant.Trial == m_Grant; }
        }

        internal bool IsExpired
        {
            get { return IsExpiring && (m_Expires < DateTime.Now); }
        }

        /// <summary>
        /// The licence server's answer to the last CheckActivated.
        /// </summary>
        internal string ServerMessage
        {
            get { return m_ServerMessage; }
        }
        #endregion

        #region Methods
        internal static void CreateInstance(string stringId, string serialNumber, int licenseLevel)
        {
            m_Instance = new ExportConnectorSettings(stringId, serialNumber, licenseLevel);
        }

        /// <summary>
        /// Asks the licence server to confirm the stored activation code, keeps what it granted
        /// and saves it.
        /// </summary>
        /// <returns>true only when the server confirms the code and a trial has not expired</returns>
        internal bool CheckActivated()
        {
            bool wasActivated = IsActivated;
            m_Grant = LicenseGrant.None;
            m_ServerMessage = "No activation code has been entered.";
            if (!string.IsNullOrEmpty(ActivationCode) &&
                !LicenseClient.Confirm(m_StringId, m_ExpressId, ActivationCode, out m_Grant, out m_Expires, out m_ServerMessage))
            {
                m_Grant = LicenseGrant.None;
            }
            Save();

            if (IsExpired && (null != Expired))
            {
                Expired(this, EventArgs.Empty);
            }
            if (!wasActivated && IsActivated && (null != Activated))
            {
                Activated(this, EventArgs.Empty);
            }
            return IsActivated;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
            using (Serializer writer = new Serializer(File.Create(m_FileName)))
            {
                writer.Write(ActivationCode);
                writer.Write(m_Grant.ToString());
                writer.Write(m_Expires);
            }
        }
        #endregion
    }
}
