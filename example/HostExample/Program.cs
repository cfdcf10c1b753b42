using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EvvoMex;
using Kofax.Eclipse.Base;

namespace HostExample
{
    /// <summary>
    /// Plays the capture host's part: drives the EvvoMex export connector through its setup and
    /// its release, in the order the host calls it.
    /// </summary>
    internal static class Program
    {
        #region Main
        [STAThread]
        private static int Main(string[] args)
        {
            string command = (0 < args.Length) ? args[0] : string.Empty;
            if (!(("info" == command) && (1 == args.Length)) &&
                !((("setup" == command) || ("export" == command)) && (3 == args.Length)))
            {
                Console.Error.WriteLine("Usage: HostExample setup JOBFILE SETTINGSFILE   opens the connector's setup dialog\n" +
                                        "       HostExample export JOBFILE SETTINGSFILE  releases the job's documents\n" +
                                        "       HostExample info                         shows the connector's product infos");
                return 2;
            }

            WriteAppProfile();
            switch (command)
            {
                case "info":
                    return Info();
                case "setup":
                    return Setup(args[1], args[2]);
                default:
                    return Export(args[1], args[2]);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Prints the connector's product infos, one key a line.
        /// </summary>
        private static int Info()
        {
            IDictionary<string, string[]> infos = new ExportConnector().ProductInfos(new Dictionary<string, string[]>());
            foreach (KeyValuePair<string, string[]> info in infos)
            {
                Console.WriteLine("{0}: {1}", info.Key, string.Join(" | ", info.Value));
            }
            return 0;
        }

        /// <summary>
        /// Loads the settings, opens the connector's setup dialog and saves the settings again.
        /// </summary>
        private static int Setup(string jobFile, string settingsFile)
        {
            try
            {
                HostJob job = new HostJob(jobFile);
                IDictionary<string, string> releaseData = LoadReleaseData(settingsFile);
                ExportConnector connector = NewConnector(settingsFile);

                connector.Setup(Exporters(releaseData), job, releaseData, new HostApplication());

                using (Stream output = File.Create(settingsFile))
                {
                    connector.SerializeSettings(output);
                }
                SaveReleaseData(settingsFile, releaseData);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex.Message.TrimStart());
                return 1;
            }
        }

        /// <summary>
        /// Releases every document of the job's batch, in number order.
        /// </summary>
        private static int Export(string jobFile, string settingsFile)
        {
            ExportConnector connector = null;
            object releaseHandle = null;
            ReleaseResult releaseResult = ReleaseResult.Succeeded;
            try
            {
                HostJob batch = new HostJob(jobFile);
                IDictionary<string, string> releaseData = LoadReleaseData(settingsFile);
                connector = NewConnector(settingsFile);

                releaseHandle = connector.StartRelease(Exporters(releaseData), batch.IndexFields, releaseData, new HostApplication());

                object batchHandle = connector.StartBatch(batch);
                ReleaseResult batchResult = ReleaseResult.Failed;
                try
                {
                    for (int number = batch.FirstDocumentNumber; number <= batch.DocumentCount; number++)
                    {
                        IDocument document = batch.GetDocument(number);
                        connector.Release(document);
                        Console.WriteLine("Released document {0} of batch {1} ({2} page(s)): {3}", number, batch.Name,
                                          document.PageCount,
                                          string.Join("; ", Enumerable.Range(0, document.IndexDataCount).Select(document.GetIndexDataValue)));
                    }
                    batchResult = ReleaseResult.Succeeded;
                }
                finally
                {
                    connector.EndBatch(batch, batchHandle, batchResult);
                }
            }
            catch (Exception ex)
            {
                releaseResult = ReleaseResult.Failed;
                Console.Error.WriteLine("Error: " + ex.Message.TrimStart());
            }

            // Also after a failure, so that the connector cleans up.
            if (null != connector)
            {
                try
                {
                    connector.EndRelease(releaseHandle, releaseResult);
                }
                catch (Exception ex)
                {
                    releaseResult = ReleaseResult.Failed;
                    Console.Error.WriteLine("Error: " + ex.Message.TrimStart());
                }
            }
            return (ReleaseResult.Succeeded == releaseResult) ? 0 : 1;
        }
        #endregion

        #region Host parts
        /// <summary>
        /// A new connector with the settings from the file, or with its defaults when there is
        /// none yet.
        /// </summary>
        private static ExportConnector NewConnector(string settingsFile)
        {
            ExportConnector connector = new ExportConnector();
            using (Stream input = File.Exists(settingsFile) ? (Stream)File.OpenRead(settingsFile) : new MemoryStream())
            {
                connector.DeserializeSettings(input);
            }
            return connector;
        }

        /// <summary>
        /// The host's exporters that the connector can choose from: its PDF file type.
        /// </summary>
        private static IList<IExporter> Exporters(IDictionary<string, string> releaseData)
        {
            return new List<IExporter> { new PdfConverter(releaseData) };
        }

        /// <summary>
        /// The release data that the host keeps with the job: key=value lines beside the settings.
        /// </summary>
        private static IDictionary<string, string> LoadReleaseData(string settingsFile)
        {
            Dictionary<string, string> releaseData = new Dictionary<string, string>();
            string fileName = settingsFile + ".releasedata";
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8).Where(l => l.Contains("=")))
                {
                    int equals = line.IndexOf('=');
                    releaseData[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
            return releaseData;
        }

        private static void SaveReleaseData(string settingsFile, IDictionary<string, string> releaseData)
        {
            File.WriteAllLines(settingsFile + ".releasedata",
                               releaseData.Select(pair => pair.Key + "=" + pair.Value), new UTF8Encoding(false));
        }

        /// <summary>
        /// Writes the host's application profile, which the connector reads for the theme, where
        /// the installed host keeps it, unless it is there already.
        /// </summary>
        private static void WriteAppProfile()
        {
            string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                           "Kofax Express", "AppProfile.xml");
            if (!File.Exists(fileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllText(fileName,
                                  "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                                  "<SerializedRoot>\n" +
                                  "  <AppSettings>\n" +
                                  "    <Members>\n" +
                                  "      <ThemeName>Office 2013</ThemeName>\n" +
                                  "    </Members>\n" +
                                  "  </AppSettings>\n" +
                                  "</SerializedRoot>\n", new UTF8Encoding(false));
            }
        }
        #endregion
    }
}
