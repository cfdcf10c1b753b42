/*
 * Holds the export connector's settings, reads and writes them as a versioned binary record, and
 * lets the user edit them in SetupDialog. Deserialize runs the private constructor, which also
 * fills the static LogDirectory and DebugMode that SapConnector.Setup reads; before that, Setup
 * sees null and false. Serialize writes the fields in the exact order the constructor reads them,
 * and any failure while reading replaces every field with defaults. Setup copies the fields into
 * the dialog and copies them back only when the user confirms with OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GALRANIA.Common;
using EvvoMex.Dialog;
using Kofax.Eclipse.Base;

namespace EvvoMex
{
  internal class SapSettings
  {
    #region Fields
    /// <summary>
    /// Static, so the settings deserialized last in this process decide the log directory and debug
    /// mode for every connector.
    /// </summary>
    internal static string LogDirectory;
    internal static bool DebugMode;
    #endregion

    #region Properties
    internal int TabPageIndex;
    internal string ClientNumber = String.Empty;
    internal bool Log;
    internal string UserName = String.Empty;
    internal string Password = String.Empty; // encoded, load/safe only
    internal string Language = String.Empty;
    internal string SapServer = String.Empty;
    internal int SystemNumber;
    internal string GatewayHost = String.Empty;
    internal string GatewayService = String.Empty;
    internal Guid FileType = Guid.Empty;
    internal string DocumentClass = String.Empty;
    internal string RepositoryId = String.Empty;
    /// <summary>
    /// Initializers hold only until the constructor runs; its catch block sets its own defaults,
    /// which differ for Language, FileType and DocumentClass.
    /// </summary>
    internal ArchivingScenario ArchivingScenario = ArchivingScenario.LateBarcode;
    internal string LateBarcode = String.Empty;
    internal bool CheckInternalBarcode = true;
    internal string EarlyBarcode = String.Empty;
    internal bool CheckExternalBarcode = true;
    internal string DocumentType = String.Empty;
    #endregion

    #region Constructors
    private SapSettings(string stringId, Stream input)
    {
      // The statics are set before the stream is read, so they take effect even when reading
      // fails.
      LogDirectory = Utilities.GetSpecialName(Utilities.SpecialName.ExportLogDirectory, stringId);
      string debugFlag = Path.Combine(Utilities.GetSpecialName(Utilities.SpecialName.ConnectorDataDirectory, stringId), "Debug");
      // Debug mode is on exactly when a file named Debug exists in the connector data directory;
      // its content is not read.
      DebugMode = File.Exists(debugFlag);

      using (Deserializer reader = new Deserializer(input))
      {
        try
        {
          int version = reader.ReadInt32();
          // Only version 0 is accepted; any other number throws, and the catch below turns that
          // into defaults.
          if (0 != version)
          {
            throw new Exception(String.Concat(stringId, ": Deserialization: Unexpected version."));
          }

          TabPageIndex = reader.ReadInt32();
          ClientNumber = reader.ReadString();
          Log = reader.ReadBoolean();
          UserName = reader.ReadString();
          Password = reader.ReadPassword();
          Language = reader.ReadString();
          SapServer = reader.ReadString();
          SystemNumber = reader.ReadInt32();
          GatewayHost = reader.ReadString();
          GatewayService = reader.ReadString();

          FileType = reader.ReadGuid();
          DocumentClass = reader.ReadString();
          RepositoryId = reader.ReadString();
          // The scenario is stored by member name, so stored data whose name no longer matches a
          // member makes Enum.Parse throw and resets every field to defaults.
          ArchivingScenario = (ArchivingScenario)Enum.Parse(typeof(ArchivingScenario), reader.ReadString());
          LateBarcode = reader.ReadString();
          CheckInternalBarcode = reader.ReadBoolean();
          EarlyBarcode = reader.ReadString();
          CheckExternalBarcode = reader.ReadBoolean();
          DocumentType = reader.ReadString();
        }
        catch (Exception)
        {
          // Every field is reset, including those read before the failure, so a partly read stream
          // never yields a mix of stored and default values.
          TabPageIndex = 0;
          ClientNumber = String.Empty;
          Log = false;
          UserName = String.Empty;
          Password = String.Empty;
          Language = "EN";
          SapServer = String.Empty;
          SystemNumber = 0;
          GatewayHost = String.Empty;
          GatewayService = String.Empty;
          FileType = new Guid("{2B1F36CB-D295-45C4-85CB-11D743DFDBE4}");
          DocumentClass = "PDF";
          RepositoryId = String.Empty;
          ArchivingScenario = ArchivingScenario.LateBarcode;
          LateBarcode = String.Empty;
          CheckInternalBarcode = true;
          EarlyBarcode = String.Empty;
          CheckExternalBarcode = true;
          DocumentType = String.Empty;
        }
      }
    }
    #endregion

    #region Methods (Interface)
    /// <summary>
    /// Factory around the private constructor; errors inside the read sequence do not escape, since
    /// the constructor falls back to defaults.
    /// </summary>
    internal static SapSettings Deserialize(string stringId, Stream input)
    {
      return new SapSettings(stringId, input);
    }

    internal void Serialize(string stringId, Stream output)
    {
      using (Serializer writer = new Serializer(output))
      {
        int version = 0;                    // start with 0
        // Must match the version check in the constructor; a different number here makes every
        // saved record load as defaults.
        writer.Write(version);

        // The write order below must mirror the read order in the constructor field by field,
        // including WritePassword pairing with ReadPassword.
        writer.Write(TabPageIndex);
        writer.Write(ClientNumber);
        writer.Write(Log);
        writer.Write(UserName);
        writer.WritePassword(Password);
        writer.Write(Language);
        writer.Write(SapServer);
        writer.Write(SystemNumber);
        writer.Write(GatewayHost);
        writer.Write(GatewayService);

        writer.Write(FileType);
        writer.Write(DocumentClass);
        writer.Write(RepositoryId);
        // Written as the member name, matching Enum.Parse on read.
        writer.Write(ArchivingScenario.ToString());
        writer.Write(LateBarcode);
        writer.Write(CheckInternalBarcode);
        writer.Write(EarlyBarcode);
        writer.Write(CheckExternalBarcode);
        writer.Write(DocumentType);
      }
    }

    internal void Setup(string stringId, IList<IExporter> exporters, IJob job, IDictionary<string, string> releaseData, IApplication licenseData)
    {
      // The connector-wide settings instance is created and saved before the dialog opens,
      // whatever the user later chooses.
      ExportConnectorSettings.CreateInstance(stringId, licenseData.SerialNumber, licenseData.LicenseLevel);
      ExportConnectorSettings.Instance.Save();

      SetupDialog dialog = new SetupDialog(exporters, job, releaseData, licenseData);
      dialog.TabPageIndex = TabPageIndex;
      dialog.ClientNumber = ClientNumber;
      dialog.Log = Log;
      dialog.UserName = UserName;
      dialog.Password = Password;
      dialog.Language = Language;
      dialog.SapServer = SapServer;
      dialog.SystemNumber = SystemNumber;
      dialog.GatewayHost = GatewayHost;
      dialog.GatewayService = GatewayService;
      dialog.FileType = FileType;
      dialog.DocumentClass = DocumentClass;
      dialog.RepositoryId = RepositoryId;
      dialog.ArchivingScenario = ArchivingScenario;
      dialog.LateBarcode = LateBarcode;
      dialog.CheckInternalBarcode = CheckInternalBarcode;
      dialog.EarlyBarcode = EarlyBarcode;
      dialog.CheckExternalBarcode = CheckExternalBarcode;
      dialog.DocumentType = DocumentType;

      // Fields change only on OK; any other dialog result leaves every field as it was.
      if (DialogResult.OK == dialog.ShowDialog())
      {
        TabPageIndex = dialog.TabPageIndex;
        ClientNumber = dialog.ClientNumber;
        Log = dialog.Log;
        UserName = dialog.UserName;
        Password = dialog.Password;
        Language = dialog.Language;
        SapServer = dialog.SapServer;
        SystemNumber = dialog.SystemNumber;
        GatewayHost = dialog.GatewayHost;
        GatewayService = dialog.GatewayService;
        FileType = dialog.FileType;
        DocumentClass = dialog.DocumentClass;
        RepositoryId = dialog.RepositoryId;
        ArchivingScenario = dialog.ArchivingScenario;
        LateBarcode = dialog.LateBarcode;
        CheckInternalBarcode = dialog.CheckInternalBarcode;
        EarlyBarcode = dialog.EarlyBarcode;
        CheckExternalBarcode = dialog.CheckExternalBarcode;
        DocumentType = dialog.DocumentType;
      }
      dialog.Dispose();
    }
    #endregion
  }
}
