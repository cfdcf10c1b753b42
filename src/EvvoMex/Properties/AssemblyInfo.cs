using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("EvvoMex")]
[assembly: AssemblyDescription("Export Documents to ERP")]
[assembly: AssemblyCompany("GALRANIA")]
[assembly: AssemblyProduct("ERP Documents")]
[assembly: ComVisible(false)]

// ExportConnector.Id reads this attribute.
[assembly: Guid("360b8898-4a6b-41b6-b545-bd62be3c80eb")]

// Shown in the setup dialog's caption and by ProductInfos.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

[assembly: InternalsVisibleTo("EvvoMex.Tests")]
