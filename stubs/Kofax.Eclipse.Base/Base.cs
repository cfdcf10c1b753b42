// Stand-in for the capture host's SDK (Kofax.Eclipse.Base): only the types and members that the
// connector calls. The host program itself is not rebuilt; example/HostExample plays its part.
using System;
using System.Collections.Generic;
using System.IO;

namespace Kofax.Eclipse.Base
{
    /// <summary>
    /// How an exporter takes the documents: page by page or a whole document at a time.
    /// </summary>
    public enum ReleaseMode
    {
        Singlepage,
        Multipage
    }

    /// <summary>
    /// Outcome of a batch, a document or a whole release, handed back to the exporter.
    /// </summary>
    public enum ReleaseResult
    {
        Succeeded,
        Failed
    }

    /// <summary>
    /// The licensed host application.
    /// </summary>
    public interface IApplication
    {
        string SerialNumber { get; }

        /// <summary>
        /// 0 while the host itself is not licensed.
        /// </summary>
        int LicenseLevel { get; }
    }

    public interface IIndexField
    {
        string Label { get; }
    }

    public interface IJob
    {
        IIndexField[] IndexFields { get; }
    }

    public interface IPage
    {
        /// <summary>
        /// The page's image file.
        /// </summary>
        string FileName { get; }
    }

    public interface IDocument
    {
        int Number { get; }
        int PageCount { get; }
        IPage GetPage(int index);
        int IndexDataCount { get; }
        string GetIndexDataValue(int index);
    }

    public interface IBatch
    {
        string Name { get; }
        int FirstDocumentNumber { get; }
        int DocumentCount { get; }
        IDocument GetDocument(int number);
    }

    /// <summary>
    /// Anything the host can export through: release scripts and file type converters.
    /// </summary>
    public interface IExporter
    {
        Guid Id { get; }
        string Name { get; }
    }

    /// <summary>
    /// A file type converter: writes a document's pages into one file of its type.
    /// </summary>
    public interface IDocumentOutputConverter : IExporter
    {
        string DefaultExtension { get; }

        /// <summary>
        /// True when the converter has settings of its own that Setup shows.
        /// </summary>
        bool IsCustomizable { get; }

        void Setup(IJob job, IDictionary<string, string> releaseData);
        void Convert(IDocument document, string fileName);
    }

    /// <summary>
    /// A release script that the host loads and drives through setup and release.
    /// </summary>
    public interface IReleaseScript2 : IExporter
    {
        string Description { get; }
        ReleaseMode WorkingMode { get; }
        bool IsSupported(ReleaseMode mode);
        void DeserializeSettings(Stream input);
        void SerializeSettings(Stream output);
        void Setup(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData);
        void Setup(IList<IExporter> exporters, IJob job, IDictionary<string, string> releaseData, IApplication licenseData);
        void CustomizeSettings(IList<IExporter> exporters, IJob job, IApplication licenseData);
        object StartRelease(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData);
        object StartRelease(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData, IApplication licenseData);
        object StartBatch(IBatch batch);
        object StartDocument(IDocument doc);
        void Release(IPage page);
        void Release(IDocument doc);
        void EndDocument(IDocument doc, object handle, ReleaseResult result);
        void EndBatch(IBatch batch, object handle, ReleaseResult result);
        void EndRelease(object handle, ReleaseResult result);
    }
}
