using System;
using System.IO;
using System.Linq;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.Interfaces;
using Brimeto.Vce.Interfaces.ProgressBar;


namespace Brimeto.Vce.Data.DC
{
    /// <summary>
    /// This object keeps information about a file being imported.
    /// It includes a redundant reference to the disk file.
    /// </summary>
    public class ImportInfo : IComparable, IImportFileInfo
    {
        private IImporter importer;
        private uint rankFromImporter;
        private string path;
        /// <summary>
        /// Set to true if this file is canceled for import.
        /// I.e. don't allow it to be imported
        /// </summary>
        public bool Canceled = false;
        /// <summary>
        /// Set to trru if the raw data stored in the .dc file has been inserted into the project database (.vdb) files.
        /// </summary>
        public bool FilesInserted;
        /// <summary>
        /// Set to true if the user has requested to skip the importer step for this file.
        /// </summary>
        private bool skipImport;
        /// <summary>
        /// After the raw data is imported in to the project, this refers to the .vdb file that was created for it.
        /// </summary>
        public IImportedFile ImportedFile = null;
        /// <summary>
        /// Whether or not the project must be recomputed because of this set of files to be imported.
        /// </summary>
        public bool NeedRecomputeProject = false;
        /// <summary>
        /// If this file was copied and renamed to prevent file name conflicts, then this refers to the original.
        /// </summary>
        public IImportedFile Originator;
        /// <summary>
        /// If this file was renamed to prevent file name conflicts, then this refers to the original name.
        /// </summary>
        public string OriginatorName;
        /// <summary>
        /// The progress bar during this import
        /// </summary>
        public IProgressBarControl ProgressBarControl;
        /// <summary>
        /// Refers to the current project.
        /// </summary>
        public Project Project;
        /// <summary>
        /// This data will retain the rank of the importer that created this item
        /// </summary>
        public uint RankFromImporter { get { return rankFromImporter; } }
        public IImporter Importer
        {
            get { return importer; }
            set
            {
                importer = value;
                if (importer != null)
                {
                    rankFromImporter = importer.Rank;
                }
                else
                {
                    rankFromImporter = 0;
                }
            }
        }
        /// <summary>
        /// The full path to the file being imported.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        /// <summary>
        /// Set to true if the user has requested to skip the importer step for this file.
        /// </summary>
        public bool SkipImport
        {
            get { return skipImport; }
            set { skipImport = value; }
        }
        /// <summary>
        /// The filename part, sans path of the file being imported
        /// </summary>
        public string FileName
        {
            get { return System.IO.Path.GetFileName(Path); }
        }
        private string typeDescription;
        /// <summary>
        /// Stores the file type description.
        /// </summary>
        public string TypeDescription
        {
            get { return typeDescription; }
            set { typeDescription = value; }
        }

        /// <summary>
        /// Creates the information for a file to be imported
        /// </summary>
        /// <param name="filePath">Full path to the file to be imported</param>
        /// <param name="importer">The importer that is cabable of importing this file, possibly the correct importer</param>
        /// <param name="project">Current project that we are importing this file into</param>
        public ImportInfo(String filePath, IImporter importer, Project project)
        {
            Path = filePath;
            Importer = importer;
            Project = project;
            NoMatchFound = false;
            FilesInserted = false;
            SkipImport = false;
            NormalImport = true;
        }

        /// <summary>
        /// Copies this import info so that it can be altered, and then returned.
        /// Does nto make a deep copy.
        /// </summary>
        /// <returns></returns>
        public ImportInfo Copy()
        {
            return (ImportInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// Indicates that the file is not found
        /// </summary>
        public bool NoMatchFound = true;
        public bool NormalImport = true;

        /// <summary>
        /// Used to sort by comparing the rank returned from the importer, then comparing the file name.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            ImportInfo ip = obj as ImportInfo;
            if (ip == null)
            {
                throw new ArgumentException("VCLMSG01057");
            }
            if ((this.Importer == null) && (ip.Importer != null))
            {
                return 1;
            }
            if ((this.Importer != null) && (ip.Importer == null))
            {
                return -1;
            }
            int ret = -1 * this.RankFromImporter.CompareTo(ip.RankFromImporter);
            if (ret != 0)
            {
                return ret;
            }
            return FileName.CompareTo(ip.FileName);
        }

    }
}
