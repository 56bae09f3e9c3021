// Stand-in for the office program's importer interfaces (Brimeto.Vce.Data.Interfaces). Not the real one.
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Interfaces.Client;

namespace Brimeto.Vce.Data.Interfaces
{
    public enum ImportMergeAction
    {
        Override = 0,
        Dismiss = 1,
        Merge = 2,
        MergeWhereDuplicated = 3,
        MergeAnyway = 4,
    }

    public delegate void ImportMidProcessDelegate();

    public class ProgressEventArgs : System.EventArgs
    {
        public int ProgressPercentage { get; set; }

        public int LoopIndex { get; set; }

        public int NumberOfLoops { get; set; }
    }

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    public interface IImportedFile
    {
    }

    public interface IImportFileInfo
    {
    }

    public interface IImporterHost
    {
    }

    public interface IImporter
    {
        string ResultSummary { get; }

        object Settings { get; set; }

        string Description { get; }

        uint Rank { get; }

        string ImportTypeDescriptionFoundDuringCanImport { get; }

        event ProgressEventHandler Progress;

        bool CanImport(string fileName, IProject project);

        IImportedFile Import(string fileName, IProject project, ImportInformation importInformation, ICoordinateSystemUI importDialogs, out bool needRecomputeProject);
    }

    public interface IImporterSupport
    {
        IImporterHost Host { get; set; }

        string[] GetBeforeImportFiles();

        string[] GetAfterImportFiles();

        string[] FileExtensions();
    }

    public interface IImporterTypeDescription
    {
        string TypeDescription { set; }

        string DefinitionExtension { get; }

        string[] GetTypeDescriptions();
    }

    public interface INeedOriginalFileName
    {
        string OriginalFileName { get; set; }
    }

    public interface IMergeDuplicateFiles
    {
        ImportMergeAction MergeAction { get; set; }
    }

    public interface IProcessDuplicateFiles
    {
    }

    public interface IMidProcessImporter
    {
        ImportMidProcessDelegate MidProcessDelegate { get; set; }
    }
}
