/*
 * Reads a line-based survey data file into the project. The header line is parsed first to learn
 * the file version, and that version, together with the requested import types, selects which
 * record classes in this assembly can decode each later line. Each decoded line is kept as a
 * record in an entity store, which the coordinate system importer, the observation reader and the
 * raw-data importer then read through this reader, in that order. Import runs that read and passes
 * the result through calibration, media file and duplicate-point processing, removing it from the
 * project if processing fails. Progress goes out through an optional callback, and messages go to
 * an ImportInformation object that can be set once.
 */
using System;
using System.Collections;
using System.IO;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.Interfaces;
using Brimeto.Vce.Data.RawData;
using static Brimeto.SCS900.Resources.Strings;

namespace Brimeto.Vce.Data.DC
{
	public class FileReader
	{
		#region delegates
		/// <summary>
		/// Progress callback; InitializeMfps passes 0 and a whole percentage of bytes read, so
		/// there the second argument runs from 0 to 100.
		/// </summary>
		public delegate void SetProgress(int min,int max);
		#endregion;

		#region fields
		private string filename;
		private ObservationList entityStore;
		/// <summary>
		/// Maps the two-character code at the start of a line to the record type that decodes it;
		/// filled by OnCreateCodecs.
		/// </summary>
		private SortedList dataElementTypeBook;
		private readonly Project project;
		private readonly ICoordinateSystemUI importDialogs;
		private readonly ImportType importType;
		private readonly bool useTerrestrial;
		/// <summary>
		/// Created fresh by each InitializeMfps; QueueMessage throws while it is null.
		/// </summary>
		private ArrayList reportMessages;
		private ProjectUnitsRecord fileContainer;
		private ObservationBatch calibrationPairSource;
		private ImportInformation importInformation;
		private ImportMidProcessDelegate midProcessDelegate;
		private SetProgress setProgress;
		private bool geoidUnknown;
		private string originalFileName = String.Empty;
		private ImportMergeAction mergeAction = ImportMergeAction.Override;
		#endregion;

		#region properties
		public bool GeoidUnknown
		{
			get
			{
				return geoidUnknown;
			}
			set
			{
				geoidUnknown = value;
			}
		}
		public ImportInformation ImportInformation
		{
			get
			{
				return importInformation;            
			}
			set
			{
				// Only the first non-null assignment takes effect, and it registers this reader's
				// file name with the report; later assignments are ignored.
				if(importInformation == null && value != null)
				{
					importInformation = value;
					importInformation.AddFile(filename);
				}
			}            
		}
		public string OriginalFileName
		{
			get
			{
				return originalFileName;
			}
			set
			{
				originalFileName = value;
			}
		}
		public ImportMergeAction MergeAction
		{
			get
			{
				return mergeAction;
			}
			set
			{
				mergeAction = value;
			}
		}
		public ImportMidProcessDelegate MidProcessDelegate
		{
			get
			{
				return midProcessDelegate;
			}
			set
			{
				midProcessDelegate = value;
			}
		}
		#endregion;

		#region Implementation
		#region constructor

		/// <summary>
		/// Reads the file header at once through OnCreateCodecs, so a missing or unreadable file
		/// fails here rather than in Read.
		/// </summary>
		public FileReader(string fname,ImportType importType,Project project,ICoordinateSystemUI iImpDlgs)
		{
			this.filename = fname;
			this.importDialogs = iImpDlgs;
			this.useTerrestrial = true;
			this.project = project;
			this.importType = importType;
			entityStore = new ObservationList();
			dataElementTypeBook = new SortedList();
			//check for VCL file problems ;
			OnCreateCodecs();
		}
		
		/// <summary>
		/// Requests points, RTK vectors and terrestrial observations.
		/// </summary>
		public FileReader(string fname,Project project,ICoordinateSystemUI iImpDlgs) : this(fname,ImportType.Points|ImportType.RTKVectors|ImportType.TerrObservations,project,iImpDlgs)
		{
			this.useTerrestrial = true;
		}

		public FileReader(string fname,Project project,ICoordinateSystemUI iImpDlgs,bool useTerrestrial) : this(fname,ImportType.Points|ImportType.RTKVectors|ImportType.TerrObservations,project,iImpDlgs)
		{
			this.useTerrestrial=useTerrestrial;
		}

		/// <summary>
		/// Initializes a new instance of the FileReader class.
		/// </summary>
		/// <param name="fname"></param>
		private FileReader(string fname)
		{
			// Used only by CanImport: it builds no type book or entity store, so only the header
			// can be read through this instance.
			this.filename = fname;
			this.useTerrestrial= true;
		}

		#endregion

		#region Codec initialization

		/// <summary>
		/// A type is registered under its SupportedVersion code when the file version lies within
		/// that attribute's first-to-last range and one of its ImportType attributes is Points or
		/// shares a flag with the requested import types. For example, with only RTKVectors
		/// requested, a type marked TerrObservations is skipped, but a type marked Points is still
		/// added.
		/// </summary>
		private void OnCreateCodecs()
		{
			Type[] typeArray;
			// Loads the header first, because the version filter below reads it through
			// FileContainer.
			ReadFileHeader();
			System.Reflection.Assembly assemblyLinked = System.Reflection.Assembly.GetExecutingAssembly();
			typeArray = assemblyLinked.GetTypes();

			foreach (Type aType in typeArray)
			{
				object[]       attributes;
				object[]       importTypeAttributes;

				attributes = aType.GetCustomAttributes(typeof(SupportedVersionAttribute), 
					false);
				importTypeAttributes = aType.GetCustomAttributes(typeof(ImportTypeAttribute), false);

				foreach (SupportedVersionAttribute attr in attributes)
				{
					if(attr.FirstVersion <= FileContainer.TargetFileVersion && FileContainer.TargetFileVersion <= attr.LastVersion)
					{
						foreach (ImportTypeAttribute importTypeAttribute in importTypeAttributes)
						{
							if(importTypeAttribute.ImportedElementType == ImportType.Points || (importType & importTypeAttribute.ImportedElementType) != 0)
							{
								dataElementTypeBook.Add(attr.Code,aType);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads and parses only the first line of the file. A missing line, or a WriteException
		/// from parsing, becomes a ReadException, and the stream is closed either way.
		/// </summary>
		private void ReadFileHeader()
		{
			FileStream headerStream = null;
			try
			{
				try
				{
					headerStream = File.OpenRead(filename);
					ByteBuffer headerBlock = ByteBuffer.ReadLine(headerStream);
					if (headerBlock == null)
					{
						throw new ReadException(XorCharTransform.Transform("", 58643));
					}
					fileContainer = new ProjectUnitsRecord(headerBlock, this);
				}
				catch (WriteException ex)
				{
					throw new ReadException(XorCharTransform.Transform("", 58863) + ex.Message);
				}
			}
			finally
			{
				if (headerStream != null)
				{
					headerStream.Close();
				}
			}
		}

		#endregion

		#region Read File

		/// <summary>
		/// Accepts versions from VCS900_v10_00 through VCS900_v15_07_05 inclusive.
		/// </summary>
		protected bool CheckVersion()
		{
			FileVersion version = FileContainer.TargetFileVersion;
			if (version < FileVersion.VCS900_v10_00)
			{
				return false;
			}
			return version <= FileVersion.VCS900_v15_07_05;
		}

		#region Initialize MFPs
		/// <summary>
		/// Reads the media file points from the file.
		/// </summary>
		private void InitializeMfps()
		{
			Int64 lengthOfFile;
			Int64 totalBytesRead;
			Int32 currentRef;
			ByteBuffer currentDataBlock;
			// The file is read again from its first line, so the header line also goes through
			// InitializeMfp and is kept only if its code is in the type book.
			FileStream vclFileStream = File.OpenRead(filename);
			reportMessages = new ArrayList();

			try
			{
				FileInfo fInfo = new FileInfo(filename);
				// A 1-based line counter, stamped into each record's Flags and shown in error
				// messages; it advances for skipped and failed lines as well.
				currentRef = 1;
				lengthOfFile = fInfo.Length;
				totalBytesRead = 0;
				currentDataBlock = null;

				do
				{
					try
					{
						currentDataBlock = ByteBuffer.ReadLine(vclFileStream);
						if (currentDataBlock == null)
						{
							break;
						}
						// Counts each line's length plus one. In a 400-byte file, lines of 49 and
						// 49 bytes bring the total to 100, so progress reports 25.
						totalBytesRead = totalBytesRead + currentDataBlock.Length + 1;
						ReportProgress(0, (int)((double)(totalBytesRead) / lengthOfFile * 100.0));

						// A line under four bytes is logged as an invalid media file with its line
						// number, and reading continues with the next line.
						if (currentDataBlock.Length < 4)
						{
							throw new WriteException(StringTableStrings.ErrorXisEmptyFile);
						}
						InitializeMfp(currentDataBlock, currentRef);
					}
					catch (WriteException)
					{
						AddReportMessage(LogMessage.ReportMessageType.Error,
							String.Format(AssemblyContext.GetResourceText(StringTableStrings.ErrorMediaFile0Invalid), currentRef), 0);
					}
					currentRef++;
				}
				while (currentDataBlock != null);
			}
			finally
			{
				vclFileStream.Close();
			}
		}

		/// <summary>
		/// Unknown codes are skipped without a message. A known type is built through its
		/// constructor taking a ByteBuffer and this reader's runtime type.
		/// </summary>
		private void InitializeMfp(ByteBuffer aDataBlock, int currentRef)
		{
			Type cv;
			string typeCode;
			string typeDefinition;

			typeCode = aDataBlock.DecodeRange(0,2);
			typeDefinition = typeCode;
			if (!dataElementTypeBook.ContainsKey(typeDefinition))
			{
				return;
			}
			cv = (Type)dataElementTypeBook[typeDefinition];
			System.Reflection.ConstructorInfo cons = cv.GetConstructor(new Type[] { typeof(ByteBuffer),base.GetType() });

			try
			{
				object mfpDefinition = cons.Invoke( new object[] { aDataBlock, this } );
				RecordBase record = mfpDefinition as RecordBase;
				if(record != null)
				{
					record.Flags = currentRef;
				}
				entityStore.Add(record);
			}
			catch(System.Reflection.TargetInvocationException ex)
			{
				// Passing on the inner exception lets a WriteException from a record constructor
				// reach the handler in InitializeMfps, which logs the line and goes on.
				throw ex.InnerException; // just throw the inner exception
			}
		}
		#endregion
		#region Read Block
		/// <summary>
		/// Reads the coordinate system, the observations and the media file points of the file.
		/// </summary>
		/// <param name="mfp">The media file points read from the file.</param>
		/// <returns>The raw data block built from the file.</returns>
		/// <exception cref="ProcessingException">Thrown when the file version is not supported.</exception>
		public RawDataBlock Read(out MediaFilePoints mfp)
		{
			mfp = null;

			if(!CheckVersion()) throw new ProcessingException();

			// Each read starts fresh: the geoid flag is cleared, and the message queue is dropped
			// until InitializeMfps creates it again.
			GeoidUnknown = false;
			reportMessages = null;
			CSDContainer.ProvideCSDContainer(Project);
			InitializeMfps();

			// The three stages share the entity store through this reader; the raw-data importer
			// needs the coordinate definition that this first stage produces.
			CoordinateSystemImporter csdImporter = new CoordinateSystemImporter(this);
			csdImporter.ProcessRecords();

			ObservationFileReader observationReader = new ObservationFileReader(this);
			observationReader.ProcessRecords();

			DcImporter importer = new DcImporter(this, csdImporter.CoordinateDefinition);
			// The caller receives the media points object that the importer holds while it
			// processes.
			mfp = importer.MediaPoints;
			importer.ProcessRecords();

			return importer.RawData;
		}
		#endregion
		#region Read Data
		/// <summary>
		/// Reads the file and constructs the VCL file tree.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="ProcessingException">Thrown when the file version is not supported.</exception>
		public IImportedFile Import()
		{
			if(!CheckVersion()) throw new ProcessingException();

			MediaFilePoints mfp;
			RawDataBlock vclFile = Read(out mfp);

			RawDataProcessorContext context = new RawDataProcessorContext(Project);

			//process the calibration and instrument points files;
			CalibrationPairProcessor calibrationPairProcessor = new CalibrationPairProcessor();
			foreach(PotentialCalibrationPointPair potCalibPair in PotentialCalibrationPointPairs)
			{
				calibrationPairProcessor.AddPotentialPair(potCalibPair);
			}
			context.AddProcessor(calibrationPairProcessor);

			context.AddProcessor(new MediaFileProcessor(mfp));

			// No limit is set on duplicate points.
			context.MaxDuplicatePoints = int.MaxValue;

			//set context.ImportDialogs reference so the internation dialog manager can be used;
			context.ImportDialogs = importDialogs;
			context.Report = importInformation;

			DuplicationProcessor duplicationProcessor;
			if (vclFile == null)
			{
				return null;
			}
			try
			{
				// If the duplication processor cannot be created, the block just read is removed
				// from the project and the import returns null.
				duplicationProcessor = DuplicationProcessor.CreateDuplicationProcessor(vclFile, MergeAction, DuplicationProcessor.MatchPolicy.All, MidProcessDelegate);
			}
			catch (Exception)
			{
				vclFile.RemoveFromProject();
				return null;
			}

			if (duplicationProcessor.CanMergeDuplications)
			{
				String reportMsg = string.Empty;
				// Logs one info line naming the chosen merge action; any other action logs
				// nothing.
				switch (duplicationProcessor.MergeAction)
				{
					case ImportMergeAction.Override:
						reportMsg = AssemblyContext.GetResourceText(StringTableStrings.Duplicated_points_override);
						break;
					case ImportMergeAction.Dismiss:
						reportMsg = AssemblyContext.GetResourceText(StringTableStrings.Duplicated_points_dismiss);
						break;
					case ImportMergeAction.Merge:
						reportMsg = AssemblyContext.GetResourceText(StringTableStrings.Duplicated_points_merge);
						break;
				}
				if (reportMsg != string.Empty)
				{
					AddReportMessage(LogMessage.ReportMessageType.Info, reportMsg, 0);
				}
			}
			// Duplicates are processed before raw-data processing, which sees the processor
			// through the context, and again after it succeeds.
			duplicationProcessor.Process();

			context.DuplicationProcessor = duplicationProcessor;

			RawDataProcessor rawDataProcessor = new RawDataProcessor(vclFile, context);
			// Raw processing reports its progress through this reader's ReportProgress, so it
			// reaches the same SetProgress callback.
			rawDataProcessor.SetProgressInfo(4, ReportProgress);
			rawDataProcessor.Process();

			if (rawDataProcessor.Success)
			{
				//now go thru the duplicate processor;
				duplicationProcessor.Process();
				duplicationProcessor.ProcessFinal();
			}
			else
			{
				// On failure the block is removed from the project's raw-data container by serial
				// number, queued messages are cleared, and the caller receives null.
				RawDataContainer.ProvideRawDataContainer(
					Project
					).Remove(vclFile.SerialNumber);
				vclFile = null;
				reportMessages.Clear();
			}

			return vclFile;
		}
		#endregion
		/// <summary>
		/// Builds a new list on each access, copying each calibration point's GPS id, grid id and
		/// Use flag.
		/// </summary>
		private IList PotentialCalibrationPointPairs
		{
			get
			{
				ArrayList returnedList = new ArrayList();

				foreach (CalibrationPoint potCalib in CalibrationPairSource.Observations)
				{
					returnedList.Add(new PotentialCalibrationPointPair(potCalib.GpsPointId, potCalib.GridPointId, potCalib.Use));
				}
				return returnedList;
			}
		}
		#region Read CSD section
		/// <summary>
		/// Reads the coordinate system definition from the file.
		/// </summary>
		/// <returns></returns>
		public CSDefinition ReadCSD()
		{
			// Unlike Read, this runs no version check and no observation or raw-data import.
			InitializeMfps();

			CoordinateSystemImporter csdImporter = new CoordinateSystemImporter(this);
			csdImporter.ProcessRecords();
			return csdImporter.CoordinateDefinition;
		}
		#endregion
		#endregion
		#endregion;

		public void AddReportMessage(LogMessage.ReportMessageType mType, string msg, uint serialNumber)
		{
			// Messages are dropped while no ImportInformation has been set.
			if (importInformation != null)
			{
				importInformation.AddMessage(mType, msg, serialNumber);
			}
		}

		public string FileName
		{
			get
			{
				return filename;
			}
		}

		internal ObservationList EntityStore
		{
			get
			{
				return entityStore;
			}
		}

		public Project Project
		{
			get
			{
				return project;
			}
		}

		public Brimeto.Vce.Interfaces.SnapIn.IMemberManagement WorldView
		{
			get
			{
				return Project.GetMemberContainer(Brimeto.Vce.Interfaces.Client.MandatoryContainers.WorldView);
			}
		}

		public ICoordinateSystemUI ImportDialogs
		{
			get
			{
				return importDialogs;
			}
		}

		/// <summary>
		/// Queues a message.
		/// </summary>
		/// <param name="message">The message.</param>
		internal void QueueMessage(string message)
		{
			// Calling this before InitializeMfps has run throws.
			if (reportMessages == null) throw new InvalidOperationException(string.Empty);
			reportMessages.Add(message);
		}

		internal ProjectUnitsRecord FileContainer
		{
			get
			{
				// Parses the header lazily when the constructor did not read it, as with the
				// instance that CanImport creates.
				if (fileContainer == null)
				{
					ReadFileHeader();
				}
				return fileContainer;
			}
		}

		internal ObservationBatch CalibrationPairSource
		{
			get
			{
				if (calibrationPairSource == null)
				{
					// Created on first access and reused afterwards.
					calibrationPairSource = new ObservationBatch(this);
				}
				return calibrationPairSource;
			}
		}

		public SetProgress Progress
		{
			set
			{
				setProgress = value;
			}
		}
		#region Implementation

		#region methods
		internal void ReportProgress(int min, int max)
		{
			if(setProgress != null)
				setProgress(min,max);
		}

		#endregion

		#endregion

		public bool IsCurrentProjectSystemDefined
		{
			get
			{
				CSDContainer csdContainer = CSDContainer.ProvideCSDContainer(project);
				// True when the project's coordinate system is anything other than an undefined
				// local system.
				return !csdContainer.CSD.IsUndefinedLocalSystem;
			}
		}

		public bool UseTerrestrial
		{
			get { return useTerrestrial; }
		}

		public static bool CanImport(string fileName, out FileVersion version)
		{
			// This default is left in place whenever the method returns false; on success it is
			// replaced with the file's own version.
			version = FileVersion.VCS900_v15_07_05;

			FileReader reader = null;

			try
			{
				// Only the header is read. I/O errors, read errors and unsupported versions all
				// return false.
				reader = new FileReader(fileName);
				if (!reader.CheckVersion())
				{
					return false;
				}
			}
			catch (IOException)
			{
				return false;
			}
			catch (ReadException)
			{
				return false;
			}

			version = reader.FileContainer.TargetFileVersion;
			return true;
		}
	}
}
