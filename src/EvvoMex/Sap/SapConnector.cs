/*
 * Wraps one COM object, m_SapSys, that sets licensing and logging options, tests and opens
 * connections, sends documents and checks barcodes. Setup should run first, since it builds its
 * options from SapSettings' static LogDirectory and DebugMode, which the SapSettings constructor
 * fills. Most calls treat a negative return code as failure, fetch the text from GetLastErrorMsg
 * and throw it in a plain Exception. m_Connected records whether OpenConnecton succeeded, so
 * CloseConnection and Close can be called more than once; after Close the COM object is released
 * and m_SapSys is null.
 */
using System;
using System.Runtime.InteropServices;

namespace EvvoMex.Sap
{
  internal class SapConnector
  {
    #region Fields
    private KGSActivatorL.SAPSYSClass m_SapSys = new KGSActivatorL.SAPSYSClass();
    /// <summary>
    /// Set only after ConnectionOpen succeeds; it guards ConnectionClose so the close call is made
    /// once per open connection.
    /// </summary>
    private bool m_Connected = false;
    #endregion

    #region Property
    internal bool Connected
    {
      get
      {
        return this.m_Connected;
      }
    }
    #endregion

    #region Methodes

    internal void Setup(bool log)
    {
      // Debug mode forces logging on even when the caller passes false, so a debug run always gets
      // a timestamped log file under LogDirectory.
      if (SapSettings.DebugMode)
      {
        log = true;
      }

      // Path to write the log file
      string logFile = log ? new LogFile(SapSettings.LogDirectory).FileName : "C:\\KGSActivatorL.log";

      int logMode = log ? 7 : 0; // Append; Severity-Text; Time-Text

      int logModeScreen = 0; // No Dialog for warnings/errors

      int debugLevel = (SapSettings.DebugMode ? 8 : 0); // No tracing 0; else 1,2,4,8...256

      // Options are pipe-delimited key=value pairs with a leading and a closing bar, e.g. with
      // logging and debug off the tail reads
      // |DebugLevel=0|Log-File=...|Log-Mode=0|Log-ModeScreen=0|. Log-File is passed even when
      // logging is off.
      string OPTION_STRING = String.Empty;
      OPTION_STRING += "|LK=<LICENSE_KEY>";

      OPTION_STRING += "|DebugLevel=" + debugLevel;

      OPTION_STRING += "|Log-File=" + logFile;
      OPTION_STRING += "|Log-Mode=" + logMode;
      OPTION_STRING += "|Log-ModeScreen=" + logModeScreen;

      OPTION_STRING += "|";

      int retCode = this.m_SapSys.SetGlobalOptions(OPTION_STRING);

      // A negative code is the failure signal; zero and positive codes are accepted.
      if (0 > retCode)
      {
        string retMsg = this.m_SapSys.GetLastErrorMsg();
        throw new Exception("KGSActivatorL licensing/logging options failed:\r\n" + retMsg);
      }
    }

    internal void TestConnection(
      string clientNumber,
      string userName,
      string password,
      string serverName,
      int systemNumber,
      string gatewayHost,
      string gatewayService,
      string language)
    {
      // Only probes the given parameters; m_Connected is left unchanged, so a successful test does
      // not count as an open connection.
      short retCode = this.m_SapSys.ConnectionTest(
        clientNumber,
        userName,
        password,
        serverName,
        systemNumber,
        gatewayHost,
        gatewayService,
        language);

      if (0 > retCode)
      {
        string retMsg = this.m_SapSys.GetLastErrorMsg();
        throw new Exception("Connection to SAP failed:\r\n" + retMsg);
      }
    }

    /// <summary>
    /// Open connection to SAP
    /// </summary>
    /// <param name="clientNumber"></param>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <param name="serverName"></param>
    /// <param name="systemNumber"></param>
    /// <param name="gatewayHost"></param>
    /// <param name="gatewayService"></param>
    /// <param name="language"></param>
    internal void OpenConnecton(
      string clientNumber,
      string userName,
      string password,
      string serverName,
      int systemNumber,
      string gatewayHost,
      string gatewayService,
      string language)
    {
      // Ends any session this object opened earlier, so calling this again replaces the previous
      // connection.
      this.CloseConnection();

      short retCode = this.m_SapSys.ConnectionOpen(
        clientNumber,
        userName,
        password,
        serverName,
        systemNumber,
        gatewayHost,
        gatewayService,
        language);

      if (0 > retCode)
      {
        string retMsg = this.m_SapSys.GetLastErrorMsg();
        throw new Exception("Connection to SAP failed:\r\n" + retMsg);
      }

      // Reached only when the open succeeded; on failure the flag stays false because
      // CloseConnection above already cleared it.
      this.m_Connected = true;
    }

    internal void CloseConnection()
    {
      if (this.m_Connected)
      {
        this.m_SapSys.ConnectionClose();
        this.m_Connected = false;
      }
    }

    /// <summary>
    /// Final teardown: afterwards m_SapSys is null, so any later method call on this object throws
    /// NullReferenceException.
    /// </summary>
    internal void Close()
    {
      this.CloseConnection();
      // The release runs only for a real COM wrapper; FinalReleaseComObject drops all of its
      // reference counts at once.
      if (Marshal.IsComObject(this.m_SapSys))
        Marshal.FinalReleaseComObject(this.m_SapSys);
      this.m_SapSys = null;
    }

    internal void UploadFile(
      string sourceFileName,
      string documentClass,
      string repositoryId,
      ArchivingScenario archivingScenario,
      string barcodeValue,
      string documentType)
    {
      string attribute = String.Empty;
      int retCode = 0;

      // EarlyWorkflow creates a work item from documentType; both barcode scenarios send
      // barcodeValue instead. A value outside the three cases leaves retCode at 0, so nothing is
      // sent and no exception is raised.
      switch (archivingScenario)
      {
        case ArchivingScenario.EarlyWorkflow:
          retCode = this.m_SapSys.DocumentWorkItemCreate(sourceFileName, repositoryId, documentType, documentClass, out attribute);
          break;

        case ArchivingScenario.EarlyBarcode:
        case ArchivingScenario.LateBarcode:
          retCode = this.m_SapSys.DocumentBarcodeSend(sourceFileName, repositoryId, barcodeValue, documentClass, out attribute);
          break;
      }

      if (0 > retCode)
      {
        string retMsg = this.m_SapSys.GetLastErrorMsg();
        throw new Exception("Export to SAP failed:\r\n" + retMsg);
      }
    }

    /// <summary>
    /// DoesBarcodeExists is called with mode 1 for an internal check and 2 for an external one.
    /// Internal: existing barcode gives true, missing gives false. External: existing gives false,
    /// missing gives true.
    /// </summary>
    internal bool CheckBarcode(string barcode, bool internalCheck)
    {
      // 0 return code = no error = barcode already exists
      bool success = (0 == this.m_SapSys.DoesBarcodeExists(barcode, (internalCheck ? 1 : 2)));

      // so only return false if checking an external barcode and it exists
      return (internalCheck ? success : !success);
    }

    /// <summary>
    /// Passes a caller-built option string straight through, in the same pipe-delimited form that
    /// Setup builds.
    /// </summary>
    internal void SetGlobalOptions(string option)
    {
      int retCode = this.m_SapSys.SetGlobalOptions(option);

      if (0 > retCode)
      {
        string retMsg = this.m_SapSys.GetLastErrorMsg();
        throw new Exception("SetGlobalOptions failed:\r\n" + retMsg);
      }
    }
    #endregion
  }
}
