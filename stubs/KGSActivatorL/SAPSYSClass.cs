// Stand-in for KGSActivatorL, the SAP ArchiveLink client library (a COM library) through which the
// connector archives documents in SAP. The real library cannot be had here, so a folder stands for
// the SAP system: one folder per SAP server name under the root directory named by the environment
// variable SAP_STANDIN_ROOT (by default <temp>/SapStandIn), read at each connection:
//   <root>/<server>/<repositoryId>/<documentId><extension>   the stored documents
//   <root>/<server>/barcodes.txt        barcode, document id, repository, document class (tab-separated)
//   <root>/<server>/workitems.txt       document type, document id, repository, document class
//   <root>/<server>/business-objects.txt  open internal barcodes held by SAP business objects,
//                                       one a line, edited by hand to play SAP's part
// Only server names that resolve to an address of this machine connect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace KGSActivatorL
{
  /// <summary>
  /// One SAP client: global options, at most one open session, uploads and barcode checks.
  /// Failures return a negative code and leave their message for <see cref="GetLastErrorMsg"/>;
  /// only faults of the folder itself (no rights, disk full) surface as exceptions.
  /// </summary>
  public class SAPSYSClass
  {
    #region Fields
    private Dictionary<string, string> m_Options = new Dictionary<string, string>();
    private string m_LastError = String.Empty;
    private string m_ServerFolder = null; // null while no session is open
    #endregion

    #region Methodes
    /// <summary>
    /// Sets the '|'-separated options "|Name=Value|...|". DebugLevel, Log-Mode and Log-ModeScreen
    /// must be numbers; Log-File and Log-Mode (not 0) turn logging on. Other options, such as the
    /// licence key LK, are only kept. Returns 0, or negative when the string is malformed, which
    /// leaves the previous options in force.
    /// </summary>
    public int SetGlobalOptions(string options)
    {
      if (options == null || options.Length < 2 || !options.StartsWith("|") || !options.EndsWith("|"))
      {
        return this.Result(-1, "SetGlobalOptions", "The options must be enclosed in '|': " + options);
      }

      Dictionary<string, string> parsed = new Dictionary<string, string>();
      foreach (string entry in options.Substring(1, options.Length - 2).Split('|'))
      {
        int equals = entry.IndexOf('=');
        if (equals <= 0)
        {
          return this.Result(-2, "SetGlobalOptions", "Option '" + entry + "' is not of the form Name=Value.");
        }

        string name = entry.Substring(0, equals);
        string value = entry.Substring(equals + 1);
        if ((name == "DebugLevel" || name == "Log-Mode" || name == "Log-ModeScreen")
          && !Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
        {
          return this.Result(-3, "SetGlobalOptions", "Option " + name + " must be a number, not '" + value + "'.");
        }
        parsed[name] = value;
      }

      this.m_Options = parsed;
      return this.Result(0, "SetGlobalOptions", "options " + String.Join(", ", parsed.Keys) + " set");
    }

    /// <summary>
    /// Checks that a session could be opened with these logon data, without opening it: 0, or
    /// negative when the logon data or the server are refused.
    /// </summary>
    public short ConnectionTest(string client, string user, string password, string server,
      int systemNumber, string gatewayHost, string gatewayService, string language)
    {
      return this.Connect(false, client, user, password, server, systemNumber, gatewayHost, gatewayService, language);
    }

    /// <summary>
    /// Opens the session on the server's folder, creating the folder if it is missing: 0, or
    /// negative as for <see cref="ConnectionTest"/>.
    /// </summary>
    public short ConnectionOpen(string client, string user, string password, string server,
      int systemNumber, string gatewayHost, string gatewayService, string language)
    {
      return this.Connect(true, client, user, password, server, systemNumber, gatewayHost, gatewayService, language);
    }

    /// <summary>
    /// Ends the open session, if any.
    /// </summary>
    public void ConnectionClose()
    {
      this.m_ServerFolder = null;
      this.Result(0, "ConnectionClose", "session closed");
    }

    /// <summary>
    /// Stores the file and records it under the barcode in barcodes.txt; attribute gets the new
    /// document id. Returns 0, or negative without a session, a valid repository id or the file.
    /// </summary>
    public int DocumentBarcodeSend(string file, string repositoryId, string barcode, string documentClass,
      out string attribute)
    {
      return this.StoreFile("DocumentBarcodeSend", file, repositoryId, "barcodes.txt", barcode, documentClass,
        out attribute);
    }

    /// <summary>
    /// Stores the file and records a work item for the document type in workitems.txt; otherwise
    /// as <see cref="DocumentBarcodeSend"/>.
    /// </summary>
    public int DocumentWorkItemCreate(string file, string repositoryId, string documentType, string documentClass,
      out string attribute)
    {
      return this.StoreFile("DocumentWorkItemCreate", file, repositoryId, "workitems.txt", documentType, documentClass,
        out attribute);
    }

    /// <summary>
    /// Mode 1: is the barcode an open internal barcode (a line of business-objects.txt)?
    /// Mode 2: is it an external barcode already sent (in barcodes.txt)? Returns 0 when it exists,
    /// 1 when not, negative without a session or for another mode.
    /// </summary>
    public int DoesBarcodeExists(string barcode, int mode)
    {
      string call = "DoesBarcodeExists(barcode=" + barcode + ", mode=" + mode + ")";
      if (this.m_ServerFolder == null)
      {
        return this.Result(-10, call, "No connection to SAP is open.");
      }
      if (mode != 1 && mode != 2)
      {
        return this.Result(-20, call, "Unknown barcode check mode " + mode + ".");
      }

      // Both lists hold the barcode in their first (or only) column.
      string list = Path.Combine(this.m_ServerFolder, mode == 1 ? "business-objects.txt" : "barcodes.txt");
      bool found = !String.IsNullOrEmpty(barcode) && File.Exists(list)
        && File.ReadAllLines(list).Any(line => line.Split('\t')[0].Trim() == barcode);
      return this.Result(found ? 0 : 1, call, found ? "exists" : "does not exist");
    }

    /// <summary>
    /// The message of the last failed call.
    /// </summary>
    public string GetLastErrorMsg()
    {
      return this.m_LastError;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// ConnectionTest (open false) and ConnectionOpen (open true); the password is never logged.
    /// </summary>
    private short Connect(bool open, string client, string user, string password, string server,
      int systemNumber, string gatewayHost, string gatewayService, string language)
    {
      string call = (open ? "ConnectionOpen" : "ConnectionTest") + "(client=" + client + ", user=" + user
        + ", server=" + server + ", system=" + systemNumber + ", gateway host=" + gatewayHost
        + ", gateway service=" + gatewayService + ", language=" + language + ")";
      string error = CheckLogon(client, user, password, server);
      if (error != null || !open)
      {
        return (short)this.Result(error == null ? 0 : -1, call, error ?? "logon accepted");
      }

      string root = Environment.GetEnvironmentVariable("SAP_STANDIN_ROOT");
      if (String.IsNullOrEmpty(root))
      {
        root = Path.Combine(Path.GetTempPath(), "SapStandIn");
      }
      this.m_ServerFolder = Directory.CreateDirectory(Path.Combine(root, server)).FullName;
      return (short)this.Result(0, call, "session on " + this.m_ServerFolder);
    }

    /// <summary>
    /// Copies the file into &lt;server&gt;/&lt;repositoryId&gt;/ under a new document id and appends
    /// "key, id, repository, document class" to the list file.
    /// </summary>
    private int StoreFile(string call, string file, string repositoryId, string listName, string key,
      string documentClass, out string attribute)
    {
      attribute = String.Empty;
      call += "(file=" + file + ", repository=" + repositoryId + ", key=" + key + ", class=" + documentClass + ")";
      if (this.m_ServerFolder == null)
      {
        return this.Result(-10, call, "No connection to SAP is open.");
      }
      if (!IsFolderName(repositoryId))
      {
        return this.Result(-11, call, "Invalid repository id '" + repositoryId + "'.");
      }
      if (!File.Exists(file))
      {
        return this.Result(-12, call, "File not found: " + file);
      }

      string id = Guid.NewGuid().ToString("N");
      string repository = Directory.CreateDirectory(Path.Combine(this.m_ServerFolder, repositoryId)).FullName;
      File.Copy(file, Path.Combine(repository, id + Path.GetExtension(file)));
      File.AppendAllText(Path.Combine(this.m_ServerFolder, listName),
        String.Join("\t", key, id, repositoryId, documentClass) + Environment.NewLine);
      attribute = id;
      return this.Result(0, call, "document id " + id);
    }

    /// <summary>
    /// Refuses empty logon data and servers that are not this machine: null, or the refusal.
    /// </summary>
    private static string CheckLogon(string client, string user, string password, string server)
    {
      if (String.IsNullOrEmpty(client) || String.IsNullOrEmpty(user) || String.IsNullOrEmpty(password))
      {
        return "Client, user and password must all be given.";
      }
      if (!IsFolderName(server))
      {
        return "'" + server + "' is not a valid SAP server name.";
      }

      IPAddress[] addresses;
      try
      {
        addresses = Dns.GetHostAddresses(server);
      }
      catch (SocketException ex)
      {
        return "SAP server " + server + " cannot be resolved: " + ex.Message;
      }
      IPAddress[] own = NetworkInterface.GetAllNetworkInterfaces()
        .SelectMany(nic => nic.GetIPProperties().UnicastAddresses).Select(unicast => unicast.Address).ToArray();
      return addresses.Any(address => IPAddress.IsLoopback(address) || own.Contains(address))
        ? null
        : "SAP server " + server + " is not reachable: it is not an address of this machine.";
    }

    /// <summary>
    /// Whether the name can be one folder below another: not empty, no separator, not "." or "..".
    /// </summary>
    private static bool IsFolderName(string name)
    {
      return !String.IsNullOrEmpty(name) && name.Trim('.').Length > 0
        && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }

    /// <summary>
    /// Ends a call: a negative code keeps the text as the last error; while Log-Mode is not 0 a
    /// line "time, severity, call = code: text" is appended to Log-File.
    /// </summary>
    private int Result(int code, string call, string text)
    {
      if (0 > code)
      {
        this.m_LastError = text;
      }

      string logFile, logMode;
      if (this.m_Options.TryGetValue("Log-File", out logFile) && !String.IsNullOrEmpty(logFile)
        && this.m_Options.TryGetValue("Log-Mode", out logMode)
        && Int32.Parse(logMode, CultureInfo.InvariantCulture) != 0)
      {
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\t"
          + (0 > code ? "ERROR" : "INFO") + "\t" + call + " = " + code + ": " + text + Environment.NewLine;
        File.AppendAllText(logFile, line);
      }
      return code;
    }
    #endregion
  }
}
