using System;
using System.IO;

/// <summary>
/// SAP namespace containing the KGSActivatorL-Add-In connector. 
/// </summary>
namespace EvvoMex.Sap
{
  /// <summary>
  /// Class for writing logfiles
  /// </summary>
  internal class LogFile
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="root">Root directory for the logs</param>
    internal LogFile(string root)
    {
      // An empty or null root turns logging off, and no directory is created.
      this.m_Log = !String.IsNullOrEmpty(root);
      if (this.m_Log)
      {
        Directory.CreateDirectory(root);
        this.m_LogDir = root;
      }
    }

    /// <summary>
    /// Get filename for next entry
    /// </summary>
    internal string FileName
    {
      get
      {
        // Name is the current local time to the millisecond, for example "03-07-2024
        // 14.05.09.123.txt", so two calls within the same millisecond give the same file.
        return Path.Combine(this.m_LogDir, String.Concat(DateTime.Now.ToString("MM-dd-yyyy HH.mm.ss.fff"), ".txt"));
      }
    }

    private readonly bool m_Log;
    private readonly string m_LogDir = String.Empty;
  }
}
