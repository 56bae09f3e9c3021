/*
 * Imports a file into a project through FileReader and reports progress and cleanup files to the
 * importer host. CanImport asks FileReader whether the file can be read. Import builds a
 * FileReader from this object's OriginalFileName, MergeAction and MidProcessDelegate.
 * InternalImport runs the same reader with fixed settings and no dialogs. Both import paths mark a
 * point in the project's transaction collector first, commit when the reader finishes, and undo
 * back to that mark when reading or calculation fails.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.Interfaces;
using Brimeto.Vce.Interfaces.Client;

namespace Brimeto.Vce.Data.DC {
	[Import]
	[System.Runtime.InteropServices.GuidAttribute("42a46333-33be-4b8a-a05f-accb943bd910")]
	public class ImportCmd : IImporter, IImporterSupport, INeedOriginalFileName, IMergeDuplicateFiles, IProcessDuplicateFiles, IMidProcessImporter {
		/// <summary>
		/// One instance is reused for every Progress event this importer raises, so handlers
		/// receive the same object updated in place rather than a new one per report.
		/// </summary>
		private ProgressEventArgs e = new ProgressEventArgs();
		/// <summary>
		/// Holds the last total passed to SetProgressPercentage; starting at -1 means any
		/// non-negative first total is reported.
		/// </summary>
		private int percentageDone = -1;
		private ICollection filesToDelete = new ArrayList ();
		private IImporterHost importerHost;

        /// <summary>
        /// Defaults are no original file name, merge where duplicated, and no mid-process callback.
        /// Callers set these properties before Import, which copies them onto the FileReader.
        /// </summary>
        public ImportCmd() {
            OriginalFileName = string.Empty;
            MergeAction = ImportMergeAction.MergeWhereDuplicated;
            this.MidProcessDelegate = null;
        }

		public string ResultSummary {
			get { return null; }
		}

		public object Settings {
			get { return ImportSettings.Settings; }
			set {}
		}
		public string Description {
			get { return string.Empty; }
		}
		public uint Rank {
			get { return 500; }
		}

		/// <summary>
		/// Only the FileReader check decides the result, and the detected file version is
		/// discarded. The description is null after a rejected file and empty after an accepted
		/// one, so null tells callers the check failed.
		/// </summary>
		public bool CanImport (string FileName, IProject iProject)
        {
			FileVersion fileVersion;
			if ( ! FileReader.CanImport (FileName, out fileVersion))
            {
				ImportTypeDescriptionFoundDuringCanImport = null;
				return false;
			}
			ImportTypeDescriptionFoundDuringCanImport = string.Empty;
			ImportTypeDescriptionFoundDuringCanImport = ImportTypeDescriptionFoundDuringCanImport.Replace ( ", ", string.Empty);
			return true;
		}

		public string ImportTypeDescriptionFoundDuringCanImport {
			get;
			private set;
		}

		public event   ProgressEventHandler Progress;

        /// <summary>
        /// The project is cast straight to Project, so any other IProject implementation throws
        /// InvalidCastException before a transaction mark is taken.
        /// </summary>
        public IImportedFile Import(string fileName, IProject iProject, ImportInformation importInformation, ICoordinateSystemUI iImportDlgs, out bool needRecomputeProject)
        {
            Project project = (Project)iProject;
            IImportedFile file = null;
            TransactMethodCall transactMethodCall = null;
            int methodBeginIndex;

            transactMethodCall = new TransactMethodCall(project.TransactionCollector);
            // UndoMethod rolls back to this mark if reading fails, so the mark must be taken
            // before the FileReader changes the project.
            methodBeginIndex = project.TransactionCollector.MarkMethodBegin();

            using (transactMethodCall)
            {
                try
                {
                    FileReader importFileReader = new FileReader(fileName, project, iImportDlgs, true);
                    importFileReader.OriginalFileName = OriginalFileName;
                    importFileReader.MergeAction = MergeAction;
                    importFileReader.MidProcessDelegate = MidProcessDelegate;
                    // Reader progress is routed through SetProgressPercentage, so repeated totals
                    // are filtered out before Progress is raised.
                    importFileReader.Progress = new FileReader.SetProgress(SetProgressPercentage);
                    importFileReader.ImportInformation = importInformation;
                    file = importFileReader.Import();
                    // This is assigned only on the success path; every failure throws, so callers
                    // never see the out value after an error.
                    needRecomputeProject = true;
                    transactMethodCall.Commit();
                }
                catch (ReadException ex)
                {
                    // Rolls back everything recorded since the mark, then rethrows as
                    // ImportException carrying only the message, without the original exception
                    // attached.
                    project.TransactionCollector.UndoMethod(methodBeginIndex);
                    throw new Data.Import.ImportException(ex.Message);
                }
                catch (CalculationException ex)
                {
                    project.TransactionCollector.UndoMethod(methodBeginIndex);
                    throw new Data.Import.ImportException(ex.Message);
                }
            }

			return file;
		}

        /// <summary>
        /// Static import for callers without an ImportCmd instance. It uses no dialogs, no
        /// progress, no original file name and MergeAnyway, and takes its import information from
        /// the project. Failures are undone as in Import but surface as a plain Exception.
        /// </summary>
        public static void InternalImport(string fileName, IProject iProject, out bool GeoidUnknown)
        {
            TransactMethodCall transactMethodCall = null;
            int methodBeginIndex;

            // Set before any work, so the out value stays false unless the reader completes and
            // reports otherwise.
            GeoidUnknown = false;

            Project project = (Project)iProject;

            transactMethodCall = new TransactMethodCall(project.TransactionCollector);
            methodBeginIndex = project.TransactionCollector.MarkMethodBegin();

            using (transactMethodCall)
            {
                try
                {
                    FileReader importFileReader = new FileReader(fileName, project, null, true);
                    importFileReader.ImportInformation = ImportInformation.GetImportInformation(project);
                    importFileReader.OriginalFileName = string.Empty;
                    importFileReader.MergeAction = ImportMergeAction.MergeAnyway;
                    importFileReader.MidProcessDelegate = null;
                    importFileReader.Progress = null;
                    importFileReader.Import();

                    GeoidUnknown = importFileReader.GeoidUnknown;

                    transactMethodCall.Commit();
                }
                catch (ReadException ex)
                {
                    project.TransactionCollector.UndoMethod(methodBeginIndex);
                    throw new Exception( ex.Message);
                }
                catch (CalculationException ex)
                {
                    project.TransactionCollector.UndoMethod(methodBeginIndex);
                    throw new Exception(ex.Message);
                }
            }
        }

		#region IImporterSupport Members

		public IImporterHost Host {
			get { return importerHost; }
			set { importerHost = value; }
		}

		public string[] GetBeforeImportFiles()
		{
			return new string[0];
		}

		public string[] GetAfterImportFiles()
		{
			// Copies the current contents into a new array; an empty collection gives an empty
			// array.
			string[] strs = new string[filesToDelete.Count];
			filesToDelete.CopyTo ( strs, 0);
			return strs;
		}

		public string[] FileExtensions()
		{
			string[] strs = new string[1];
			strs[0] = ".y";
			return strs;
		}
		#endregion
		
		/// <summary>
		/// Raises Progress only when total differs from the last reported total, so a repeated
		/// total with a new current is dropped. Total is published as ProgressPercentage and
		/// current as LoopIndex. For example, calls (1,20), (2,20), (2,40) raise two events, with
		/// percentages 20 and 40.
		/// </summary>
		private void SetProgressPercentage(int current, int total)
		{
			if ( this.percentageDone == total)
			{
				return;
			}
			e.ProgressPercentage = total;
			e.LoopIndex = current;
			e.NumberOfLoops = 5;
			if ( Progress != null)
			{
				Progress ( this, e);
			}
            this.percentageDone = total;
		}

        public string OriginalFileName { get; set; }
        public ImportMergeAction MergeAction { get; set; }
        public ImportMidProcessDelegate MidProcessDelegate { get; set; }


/// <summary>
/// Lazily created single instance returned by ImportCmd.Settings; the private constructor stops
/// other code from creating more.
/// </summary>
public class ImportSettings {
        private ImportSettings() { }
        public static ImportSettings Settings {
            get {
                if (trialSettings == null)
                    trialSettings = new ImportSettings();
                return trialSettings;
            }
        }
        private static ImportSettings trialSettings = null;
    }




	}
}
