/*
 * Turns the records read by a FileReader into raw-data items inside a DCDataBlock, which is
 * created on first access to RawData. The base RecordProcessor raises RecordProcessed for each
 * record. The handler drops coordinate records whose header fails validation and lets records
 * implementing IItemHandler call back into the public Import, Begin and Add methods, then
 * registers import IDs for the block. Terrestrial observations go through one TotalStationImporter
 * at a time: BeginStationImport opens it, AddObservation feeds it, and a new station or the
 * Finished event closes it with an orientation check. Feature codes gathered during the import are
 * held in an ImportContext and attached to points only in OnFinished. Azimuths are indexed by
 * station point ID so that repeated or reversed azimuths can be detected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Data.FeatureCoding;
using Brimeto.Vce.Data.LogMessage;
using Brimeto.Vce.Data.RawData;
using AzimuthType = Brimeto.Vce.Data.RawData.AzimuthType;
using Brimeto.Vce.Features.FeatureCoding;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Interfaces.FeatureCoding;
using Brimeto.Vce.Interfaces.FeatureDefinitions;
using Brimeto.Vce.Interfaces.SnapIn;
using Brimeto.Vce.Interfaces.Units;
using FeatureAttribute = Brimeto.Vce.Data.FeatureCoding.Attribute;

internal class DcImporter : RecordProcessor
{
    public const double DefaultTolerance = 0.19;

    internal const string ImportFlagsTypeName = "Brimeto.Vce.Data.DC.RawDataManager.DCImportFlags";

    /// <summary>
    /// Computed once and passed to CreateRawDataCoordinate, so every coordinate item this importer
    /// creates is made as an RDCoordinate.
    /// </summary>
    private static readonly Guid CoordinateGuid = TypeGuidExt.GetGUID(typeof(RDCoordinate));

    /// <summary>
    /// Counts observations that arrived with no open station while the Adjusted flag was set;
    /// UndoLastImport removes at most this many serial numbers.
    /// </summary>
    private int orphanObservationCount;
    /// <summary>
    /// Serial numbers of RDTSObservation items pushed by PushSerialNumber, kept last-in-first-out
    /// so that UndoLastImport removes the newest first.
    /// </summary>
    private Stack<uint> importedSerialNumbers;
    private readonly CSDefinition coordinateSystem;
    /// <summary>
    /// Stays null until RawData is first read; HasDataBlock, Units and OnFinished all test it.
    /// </summary>
    private DCDataBlock dataBlock;
    private DuplicationHelper duplicationHelper;
    /// <summary>
    /// The station currently receiving observations, or null when no station is open.
    /// </summary>
    private TotalStationImporter totalStationImporter;
    /// <summary>
    /// Holds each feature-code host paired with its codes until OnFinished turns them into point
    /// feature codes.
    /// </summary>
    private ImportContext importContext;
    private MediaFilePoints mediaPoints;
    private PointsRecord2 jobInfo;
    private ImportFlags flags;
    /// <summary>
    /// Keys are station point IDs and values are ArrayLists of the RDAzimuth items created by
    /// ImportAzimuth, so duplicate checks only see azimuths from this importer.
    /// </summary>
    private Hashtable azimuthsByStation = new Hashtable();

    public DcImporter(FileReader reader, CSDefinition coordinateSystem) : base(reader)
    {
        importContext = new ImportContext();
        this.coordinateSystem = coordinateSystem;
        duplicationHelper = new DuplicationHelper();
        mediaPoints = new MediaFilePoints();
        RecordProcessed += new RecordProcessor.RecordHandler(OnRecordProcessed);
        Finished += new RecordProcessor.FinishedHandler(OnFinished);
        Flags = ImportFlags.None;
        orphanObservationCount = 0;
        importedSerialNumbers = new Stack<uint>();
        progressId = 3;
    }

    public ImportFlags Flags
    {
        get { return flags; }
        set { flags = value; }
    }

    public DuplicationHelper DuplicationHelper
    {
        get { return duplicationHelper; }
    }

    public MediaFilePoints MediaPoints
    {
        get { return mediaPoints; }
    }

    public RawDataBlock RawData
    {
        get
        {
            // Lazy creation: the first read adds one new DCDataBlock to the project's raw-data
            // container and later reads reuse it. The file name is OriginalFileName unless that is
            // empty, in which case FileName is used.
            if (dataBlock == null)
            {
                RawDataContainer container = RawDataContainer.ProvideRawDataContainer((IProject)Reader.Project);
                dataBlock = (DCDataBlock)container.Add(typeof(DCDataBlock));
                dataBlock.FileProperties.FullName = Reader.OriginalFileName != string.Empty ? Reader.OriginalFileName : Reader.FileName;
                dataBlock.FileProperties.CreationTimeString = Reader.FileContainer.DateStamp;
            }
            return dataBlock;
        }
    }

    public bool HasDataBlock
    {
        get { return dataBlock != null; }
    }

    public CSDefinition CoordinateSystem
    {
        get { return coordinateSystem; }
    }

    public ObservationBatch ProjectInfo
    {
        get { return Reader.CalibrationPairSource; }
    }

    public PointsRecord2 JobInfo
    {
        get { return jobInfo; }
    }

    public IUnits Units
    {
        get
        {
            // The project is reached through the block's hosting project, so this throws until
            // RawData has been read at least once.
            if (dataBlock == null)
            {
                throw new InvalidOperationException(XorCharTransform.Transform("", 60439));
            }
            return ((Project)dataBlock.HostingProject).Units;
        }
    }

    /// <summary>
    /// The listed kind values form one group. ImportRecord, ReplayDeferred and ToRawDataStatus use
    /// it to keep these kinds from being imported as ordinary coordinates or observations.
    /// </summary>
    public static bool IsSupportedKind(FeatureCodeKind kind)
    {
        switch ((int)kind)
        {
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
            case 14:
            case 15:
            case 16:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Several steps share a solution type; for example, steps 4 and 10 both give 4, and steps 1,
    /// 2, 5, 7 and 8 all give 0. Any step not listed throws ApplicationException.
    /// </summary>
    public static GPSSolutionType ToSolutionType(AdjustmentStep step)
    {
        switch (step)
        {
            case (AdjustmentStep)6:
                return (GPSSolutionType)1;
            case (AdjustmentStep)4:
            case (AdjustmentStep)10:
                return (GPSSolutionType)4;
            case (AdjustmentStep)3:
            case (AdjustmentStep)9:
                return (GPSSolutionType)3;
            case (AdjustmentStep)1:
            case (AdjustmentStep)2:
            case (AdjustmentStep)5:
            case (AdjustmentStep)7:
            case (AdjustmentStep)8:
                return (GPSSolutionType)0;
            default:
                throw new ApplicationException(XorCharTransform.Transform("", 57412));
        }
    }

    /// <summary>
    /// Steps 1, 2, 5 and 8 map to the value -1 instead of throwing; any step not listed throws
    /// ApplicationException.
    /// </summary>
    public static GPSProcessorType ToProcessorType(AdjustmentStep step)
    {
        switch (step)
        {
            case (AdjustmentStep)3:
            case (AdjustmentStep)4:
                return (GPSProcessorType)2;
            case (AdjustmentStep)6:
                return (GPSProcessorType)3;
            case (AdjustmentStep)7:
                return (GPSProcessorType)4;
            case (AdjustmentStep)9:
            case (AdjustmentStep)10:
                return (GPSProcessorType)5;
            case (AdjustmentStep)1:
            case (AdjustmentStep)2:
            case (AdjustmentStep)5:
            case (AdjustmentStep)8:
                return unchecked((GPSProcessorType)(-1));
            default:
                throw new ApplicationException(XorCharTransform.Transform("", 63199));
        }
    }

    /// <summary>
    /// Removes the most recently pushed serial numbers from the block, newest first. For example,
    /// with orphanObservationCount 2 and five serials pushed, the last two are removed and the
    /// other three are discarded without removal.
    /// </summary>
    public void UndoLastImport()
    {
        // Taking the minimum keeps Pop from being called on an empty stack, where it would throw
        // InvalidOperationException.
        int count = Math.Min(orphanObservationCount, importedSerialNumbers.Count);
        for (int i = 0; i < count; i++)
        {
            RawDataBlock block = RawData;
            uint serialNumber = importedSerialNumbers.Pop();
            block.Remove(serialNumber);
        }
        // Clearing the stack means a later undo only sees serial numbers pushed after this call.
        importedSerialNumbers.Clear();
    }

    /// <summary>
    /// Only RDTSObservation items are recorded; any other object is ignored.
    /// </summary>
    public void PushSerialNumber(object item)
    {
        RDTSObservation observation = item as RDTSObservation;
        if (observation != null)
        {
            importedSerialNumbers.Push(observation.SerialNumber);
        }
    }

    /// <summary>
    /// Records that do not implement IItemHandler are skipped without registering IDs. Reading
    /// RawData afterwards creates the block even if the handler added nothing.
    /// </summary>
    private void OnRecordProcessed(RecordBase record, int index)
    {
        ICoordinateRecord coordinateRecord = record as ICoordinateRecord;
        if (coordinateRecord != null && !ObservationBatch.ValidateHeader(coordinateRecord, Reader))
        {
            return;
        }
        IItemHandler handler = record as IItemHandler;
        if (handler == null)
        {
            return;
        }
        handler.Handle(this, index);
        duplicationHelper.AddImportID((IEnumerable)RawData, record.Flags);
    }

    /// <summary>
    /// The open station is closed first so its orientation check runs before the import ends. When
    /// no block exists, nothing was imported and feature codes are skipped.
    /// </summary>
    private void OnFinished()
    {
        if (totalStationImporter != null)
        {
            FinishStation();
        }
        if (dataBlock == null)
        {
            return;
        }
        ImportContext.HostFeatureCodes[] hostFeatureCodes = importContext.ProvideFeatureCodes();
        foreach (ImportContext.HostFeatureCodes host in hostFeatureCodes)
        {
            foreach (FeatureCode featureCode in host.FeatureCodes)
            {
                // Hosts are cast to RDPoint. Hosts no longer in the block, such as those removed
                // by UndoLastImport or ImportAzimuth, or not attached to a hosting project, get no
                // feature codes.
                RDPoint point = (RDPoint)host.Host;
                if (!dataBlock.Contains(point.SerialNumber))
                {
                    continue;
                }
                if (point.RawDataBlock == null || point.RawDataBlock.HostingProject == null)
                {
                    continue;
                }
                FeatureCodeImportHelper.CreateFeatureCodes(point, featureCode, duplicationHelper, mediaPoints);
                // The warning check runs once for each feature code, and only when the reader has
                // import information to log to.
                if (Reader.ImportInformation != null)
                {
                    FeatureCodeImportHelper.LogFileOrPhotoAttributeValueMissingWarning(host.Host.FeatureCodes, Reader.ImportInformation);
                }
            }
        }
    }

    /// <summary>
    /// Reading RawData here also creates the block if needed, so the job name is always stored.
    /// </summary>
    public void SetJobInfo(PointsRecord2 record)
    {
        jobInfo = record;
        RawData.JobName = record.RecordName;
    }

    /// <summary>
    /// Kinds in the IsSupportedKind group never create a coordinate. Of them, only kind 15 has an
    /// effect: it marks as not latest the result of every traverse that lists this point name among
    /// its stations.
    /// </summary>
    public void ImportRecord(ICoordinateRecord record)
    {
        if (IsSupportedKind(record.Category))
        {
            if ((int)record.Category != 15)
            {
                return;
            }
            foreach (RawDataBase item in RawData)
            {
                RDTraverse traverse = item as RDTraverse;
                if (traverse == null)
                {
                    continue;
                }
                foreach (string stationPointId in traverse.StationPointIDs)
                {
                    if (stationPointId == record.CoordName && traverse.Result != null)
                    {
                        traverse.Result.IsLatest = false;
                    }
                }
            }
            return;
        }

        ICoordinate coordinate = ProjectInfo.CreateCoordinate(record);
        if (coordinate == null)
        {
            // A default message key is replaced by one chosen from the record's coordinate system,
            // and the point name is formatted into the resulting resource text.
            string messageKey = XorCharTransform.Transform("", 63129);
            switch (record.CoordinateSystem)
            {
                case (CoordSystem)2:
                    messageKey = XorCharTransform.Transform("", 58413);
                    break;
                case (CoordSystem)0:
                case (CoordSystem)1:
                    messageKey = XorCharTransform.Transform("", 63069);
                    break;
            }
            Reader.AddReportMessage((ReportMessageType)0, string.Format(AssemblyContext.GetResourceText(messageKey), record.CoordName), 0u);
            return;
        }

        RDCoordinate rdCoordinate = CreateCoordinate(record.CoordName, coordinate);
        // Import IDs come from RecordBase.Flags, so a record of another type gets no import ID.
        if (record is RecordBase)
        {
            duplicationHelper.AddImportID(((RecordBase)record).Flags, (IUniquelyIdentifyImportedData)rdCoordinate);
        }
        rdCoordinate.Status = ToRawDataStatus(record.Category);
        // Feature codes are taken from the records that follow this one in the entity store; see
        // AddFeatureCodes.
        IFeatureCodeProviderRecord featureCodeProvider = record as IFeatureCodeProviderRecord;
        if (featureCodeProvider != null)
        {
            AddFeatureCodes(featureCodeProvider, rdCoordinate);
        }
    }

    /// <summary>
    /// Nothing happens when terrestrial import is off. Closing the previous station first makes
    /// each station's orientation check run once, before the next station is opened.
    /// </summary>
    public void BeginStationImport(IInstrumentLocation location)
    {
        if (!Reader.UseTerrestrial)
        {
            return;
        }
        if (totalStationImporter != null)
        {
            FinishStation();
        }
        totalStationImporter = new TotalStationImporter(this, location);
    }

    /// <summary>
    /// With a station open, the observation goes to it. Without one, it is accepted only when the
    /// Adjusted flag is set and is then only counted, not stored; otherwise ApplicationException is
    /// thrown.
    /// </summary>
    public void AddObservation(IObservationInfo observation)
    {
        if (!Reader.UseTerrestrial)
        {
            return;
        }
        if (totalStationImporter != null)
        {
            totalStationImporter.ImportObservation(observation);
            return;
        }
        if ((Flags & ImportFlags.Adjusted) == 0)
        {
            throw new ApplicationException(XorCharTransform.Transform("", 57803));
        }
        orphanObservationCount++;
    }

    /// <summary>
    /// With terrestrial import off, only records whose Elevation is not NaN produce a bare station.
    /// The record's Elevation value is passed as the azimuth.
    /// </summary>
    public void ImportStation(TerrObservationBase record)
    {
        if (!Reader.UseTerrestrial)
        {
            if (double.IsNaN(record.Elevation))
            {
                return;
            }
            RDStationBase station = (RDStationBase)RawData.Add(TypeGuidExt.GetGUID(typeof(RDStationBase)));
            duplicationHelper.AddImportID(record.Flags, (IUniquelyIdentifyImportedData)station);
            ImportAzimuth(FormatStationName(record), record.Elevation, (AzimuthType)0, station, record.Flags);
            return;
        }
        // A station must have been opened by BeginStationImport first.
        if (totalStationImporter == null)
        {
            throw new ApplicationException(XorCharTransform.Transform("", 57803));
        }
        if (!double.IsNaN(record.Elevation))
        {
            ImportAzimuth(FormatStationName(record), record.Elevation, (AzimuthType)0, totalStationImporter.TotalStation, record.Flags);
        }
        // The azimuth has already been imported when this point ID check runs, so it remains even
        // if the check throws.
        if (((RDPoint)totalStationImporter.TotalStation).PointID != record.Identifier)
        {
            throw new ApplicationException(XorCharTransform.Transform("", 59214));
        }
        totalStationImporter.ImportPoint(record);
    }

    /// <summary>
    /// Description2 is used unless the Reversed flag is set and Description2 is empty. In that case
    /// the Elevation value is formatted with the project's angular units, so with Reversed off an
    /// empty Description2 is returned as it is.
    /// </summary>
    public string FormatStationName(TerrObservationBase record)
    {
        if ((Flags & ImportFlags.Reversed) == 0 || record.Description2 != string.Empty)
        {
            return record.Description2;
        }
        return ((IGeneric)Reader.Project.Units.Angular).Format(record.Elevation);
    }

    /// <summary>
    /// Kinds in the IsSupportedKind group are skipped. Only observations implementing
    /// IObservationInfo are forwarded, and they follow the same open-station and orphan rules as
    /// AddObservation.
    /// </summary>
    public void ReplayDeferred(IQualifiedObservation observation)
    {
        if (IsSupportedKind(observation.Category))
        {
            return;
        }
        Type type = observation.GetType();
        if (ObservationList.ImplementsInterface(type, typeof(IObservationInfo)))
        {
            AddObservation((IObservationInfo)observation);
        }
    }

    /// <summary>
    /// Kind 4 is tested first and gives status 2; kinds in the IsSupportedKind group give 1; any
    /// other kind gives 0.
    /// </summary>
    private RawDataStatus ToRawDataStatus(FeatureCodeKind kind)
    {
        if ((int)kind == 4)
        {
            return (RawDataStatus)2;
        }
        if (IsSupportedKind(kind))
        {
            return (RawDataStatus)1;
        }
        return (RawDataStatus)0;
    }

    /// <summary>
    /// Note items are created only for records that pass IsImportableNote, and the record's
    /// PointName becomes the note text.
    /// </summary>
    public void ImportNote(PointsFile record)
    {
        if (!IsImportableNote(record))
        {
            return;
        }
        RDNote note = (RDNote)RawData.CreateRawData(TypeGuidExt.GetGUID(typeof(RDNote)));
        duplicationHelper.AddImportID(record.Flags, (IUniquelyIdentifyImportedData)note);
        note.AddNote(record.PointName);
    }

    /// <summary>
    /// An azimuth from a station to itself is reported and skipped. A duplicate is looked for first
    /// in the same direction, then reversed with azimuth plus π wrapped by Angle.WholeCircle. For
    /// example, A to B at 0.5 rad matches a stored B to A at 0.5 + π.
    /// </summary>
    protected void ImportAzimuth(string pointId, double azimuth, AzimuthType azimuthType, RDStationBase station, int importId)
    {
        if (pointId == ((RDPoint)station).PointID)
        {
            Reader.AddReportMessage((ReportMessageType)0, string.Format(AssemblyContext.GetResourceText(XorCharTransform.Transform("", 60799)), pointId, ((RDPoint)station).PointID), 0u);
            return;
        }
        RDAzimuth existing = FindAzimuth(((RDPoint)station).PointID, pointId, azimuth, azimuthType);
        if (existing == null)
        {
            existing = FindAzimuth(pointId, ((RDPoint)station).PointID, Angle.WholeCircle(azimuth + Math.PI), azimuthType);
        }
        if (existing != null)
        {
            // A match on another station whose only observation is that azimuth causes the whole
            // station to be removed, and the new azimuth replaces it. Any other match is reported
            // and nothing is added.
            if (existing.Station.SerialNumber != station.SerialNumber && existing.Station.ObservationsUnsorted.Count == 1)
            {
                existing.RawDataBlock.Remove(existing.Station.SerialNumber);
            }
            else
            {
                Reader.AddReportMessage((ReportMessageType)0, string.Format(AssemblyContext.GetResourceText(XorCharTransform.Transform("", 62091)), ((RDPoint)station).PointID, pointId), 0u);
                return;
            }
        }
        // The azimuth is created as an observation of the station toward pointId and then
        // registered, so later duplicates of it can be found.
        RDAzimuth rdAzimuth = (RDAzimuth)RawData.CreateRawDataObs(station, TypeGuidExt.GetGUID(typeof(RDAzimuth)), pointId);
        duplicationHelper.AddImportID(importId, (IUniquelyIdentifyImportedData)rdAzimuth);
        rdAzimuth.SetAzimuth(azimuth, azimuthType, (RawDataStatus)0);
        RegisterAzimuth(rdAzimuth, station);
    }

    /// <summary>
    /// The related-file item is always created. When FileProperties reports that the file does not
    /// exist, a quality flag and a report message carrying the item's serial number are added.
    /// </summary>
    public void ImportRelatedFile(ILabeled record)
    {
        RDRelatedFile relatedFile = (RDRelatedFile)RawData.CreateRawData(TypeGuidExt.GetGUID(typeof(RDRelatedFile)));
        if (record is RecordBase)
        {
            duplicationHelper.AddImportID(((RecordBase)record).Flags, (IUniquelyIdentifyImportedData)relatedFile);
        }
        relatedFile.FileProperties.FullName = record.Label;
        if (relatedFile.FileProperties.Exists)
        {
            return;
        }
        string fileName = relatedFile.FileProperties.Name;
        uint serialNumber = relatedFile.SerialNumber;
        QualityFlagManager qualityFlags = QualityFlagManager.ProvideManager((Project)RawData.HostingProject);
        qualityFlags.AddFlag(serialNumber, fileName, (QualityMarkingFlag.Type)1, XorCharTransform.Transform("", 61019));
        Reader.AddReportMessage((ReportMessageType)1, fileName, serialNumber);
    }

    /// <summary>
    /// Only records with Kind 1 and Group 2 create an initialization item; its point ID is taken
    /// from Description4.
    /// </summary>
    public void ImportInitialization(PointsRecord record)
    {
        if ((int)record.Kind != 1)
        {
            return;
        }
        if ((int)record.Group != 2)
        {
            return;
        }
        RDInitialization initialization = (RDInitialization)RawData.CreateRawData(TypeGuidExt.GetGUID(typeof(RDInitialization)));
        duplicationHelper.AddImportID(record.Flags, (IUniquelyIdentifyImportedData)initialization);
        ((RDPoint)initialization).PointID = record.Description4;
        initialization.Time = record.Time;
    }

    /// <summary>
    /// Linear search of the block that returns the first traverse with a matching name, or null if
    /// there is none.
    /// </summary>
    private RDTraverse FindTraverse(string name)
    {
        foreach (RawDataBase item in RawData.RawData)
        {
            RDTraverse traverse = item as RDTraverse;
            if (traverse != null && traverse.Name == name)
            {
                return traverse;
            }
        }
        return null;
    }

    /// <summary>
    /// Traverses are reused by SiteId, so several records update the same one. The import ID is
    /// registered only when the traverse is first created.
    /// </summary>
    public void ImportTraverse(TerrObservationRecord6 record)
    {
        if (!Reader.UseTerrestrial)
        {
            return;
        }
        if (record == null)
        {
            return;
        }
        RDTraverse traverse = FindTraverse(record.Header.SiteId);
        if (traverse == null)
        {
            traverse = (RDTraverse)RawData.CreateRawData(TypeGuidExt.GetGUID(typeof(RDTraverse)));
            traverse.Name = record.Header.SiteId;
            duplicationHelper.AddImportID(((RecordBase)record).Flags, (IUniquelyIdentifyImportedData)traverse);
        }
        // An existing result is updated in place; a new result is created only when the traverse
        // has none.
        TraverseResult result = traverse.Result;
        if (result == null)
        {
            result = new TraverseResult();
        }
        // Status 1 stores raw misclosures and status 3 stores adjusted values and marks the result
        // latest. Any code other than 1, 2 or 3 leaves the result fields unchanged. Easting is
        // read from FifthValue and northing from FourthValue.
        switch (record.StatusCode)
        {
            case 1:
                result.IsLatest = false;
                result.RawAngularMisclosure = record.FirstValue;
                result.RawDistanceMisclosure = record.SecondValue;
                result.RawPrecision = record.ThirdValue;
                break;
            case 2:
                result.IsLatest = false;
                break;
            case 3:
                result.IsLatest = true;
                // StatusCode is always 3 here, so only the trailer's Version decides the
                // adjustment type.
                result.AdjustmentType = ToAdjustmentType(record.StatusCode, record.Trailer);
                result.AngularDistribution = ToDistributionMethod(record.Trailer.Flags2);
                result.ElevationDistribution = ToDistributionMethod(record.Trailer.Status);
                result.AngularMisclosure = record.FirstValue;
                result.EastingMisclosure = record.FifthValue;
                result.NorthingMisclosure = record.FourthValue;
                result.ElevationMisclosure = record.SixthValue;
                result.DistanceMisclosure = record.SecondValue;
                result.HorizontalPrecision = record.ThirdValue;
                result.TraverseLength = record.SeventhValue;
                result.IsOfficeComputed = false;
                break;
        }
        // The station list is replaced on each call, using the identifiers of this record's
        // observations in order.
        ArrayList stationPointIds = new ArrayList();
        foreach (TerrObservationsRecord observation in record.Observations)
        {
            stationPointIds.Add(observation.Identifier);
        }
        traverse.SetStationPointIDs(stationPointIds);
        traverse.SetBackSight(record.Header.Instrument, record.Header.Temperature);
        traverse.SetForeSight(record.Header.Surveyor, record.Header.Pressure);
        traverse.Result = result;
    }

    /// <summary>
    /// 1 gives 0 and 2 gives 1; any other value, such as 0 or 7, gives 2.
    /// </summary>
    private ErrorDistributionMethod ToDistributionMethod(int value)
    {
        switch (value)
        {
            case 1:
                return (ErrorDistributionMethod)0;
            case 2:
                return (ErrorDistributionMethod)1;
            default:
                return (ErrorDistributionMethod)2;
        }
    }

    /// <summary>
    /// Only status code 3 with trailer Version 1 or 2 gives a non-zero type; every other
    /// combination gives 0.
    /// </summary>
    private TravAdjust ToAdjustmentType(int statusCode, TerrStatusRecord status)
    {
        if (statusCode == 3 && status.Version == 1)
        {
            return (TravAdjust)1;
        }
        if (statusCode == 3 && status.Version == 2)
        {
            return (TravAdjust)2;
        }
        return (TravAdjust)0;
    }

    /// <summary>
    /// Groups with fewer than two child points are skipped. Unlike ImportTraverse, this always
    /// creates a new traverse rather than looking one up by name.
    /// </summary>
    public void ImportTraverseGroup(TerrObservationRecord9 record)
    {
        if (!Reader.UseTerrestrial)
        {
            return;
        }
        if (record == null)
        {
            return;
        }
        ArrayList stationPointIds = new ArrayList();
        foreach (TerrObservationsRecord child in record.Children)
        {
            stationPointIds.Add(child.Identifier);
        }
        if (stationPointIds.Count <= 1)
        {
            return;
        }
        RDTraverse traverse = (RDTraverse)RawData.CreateRawData(TypeGuidExt.GetGUID(typeof(RDTraverse)));
        duplicationHelper.AddImportID(((RecordBase)record).Flags, (IUniquelyIdentifyImportedData)traverse);
        traverse.Name = record.SiteId;
        traverse.SetStationPointIDs(stationPointIds);
        traverse.SetBackSight(record.Instrument, record.Temperature);
        traverse.SetForeSight(record.Surveyor, record.Pressure);
    }

    /// <summary>
    /// Scans the entity store from just after this record up to the next feature-code provider.
    /// Each PointAttributesRecord in between adds a feature named by Description6, holding its
    /// converted attributes. If the record is not found, IndexOf gives -1 and the scan starts at
    /// index 0.
    /// </summary>
    internal void AddFeatureCodes(IFeatureCodeProviderRecord record, IFeatureCodeHost host)
    {
        FeatureCode featureCode = new FeatureCode(record.FeatureCode);
        int index = ((IList)Reader.EntityStore).IndexOf(record) + 1;
        for (; index < Reader.EntityStore.Count; index++)
        {
            if (Reader.EntityStore[index] is IFeatureCodeProviderRecord)
            {
                break;
            }
            PointAttributesRecord attributesRecord = Reader.EntityStore[index] as PointAttributesRecord;
            if (attributesRecord == null)
            {
                continue;
            }
            Feature feature = featureCode.Add(attributesRecord.Description6);
            IDCAttribute[] attributes = attributesRecord.Attributes;
            for (int i = 0; i < attributes.Length; i++)
            {
                feature.Add(ConvertAttribute(attributes[i]));
            }
        }
        // The codes are only stored here; OnFinished attaches them once every record has been
        // processed.
        importContext.Add(host, featureCode);
    }

    /// <summary>
    /// Values are cast to the type that matches the attribute kind, so a mismatched value throws
    /// InvalidCastException. Empty date or time text becomes DateTime.MinValue; other text goes
    /// through DateTime.Parse, which throws FormatException on unparsable input. Unlisted kinds
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    private static FeatureAttribute ConvertAttribute(IDCAttribute attribute)
    {
        switch (attribute.AttributeType)
        {
            case (AttributeTypes)1:
                return new DoubleAttribute(attribute.AttributeName, (double)attribute.AttributeValue);
            case (AttributeTypes)2:
                return new IntegerAttribute(attribute.AttributeName, (int)attribute.AttributeValue);
            case (AttributeTypes)0:
                return new StringAttribute(attribute.AttributeName, (string)attribute.AttributeValue);
            case (AttributeTypes)3:
                {
                    string text = (string)attribute.AttributeValue;
                    if (string.IsNullOrEmpty(text))
                    {
                        return new DateAttribute(attribute.AttributeName, DateTime.MinValue);
                    }
                    return new DateAttribute(attribute.AttributeName, DateTime.Parse((string)attribute.AttributeValue));
                }
            case (AttributeTypes)4:
                {
                    string text = (string)attribute.AttributeValue;
                    if (string.IsNullOrEmpty(text))
                    {
                        return new TimeAttribute(attribute.AttributeName, DateTime.MinValue);
                    }
                    return new TimeAttribute(attribute.AttributeName, DateTime.Parse((string)attribute.AttributeValue));
                }
            case (AttributeTypes)5:
                return new ListAttribute(attribute.AttributeName, (string)attribute.AttributeValue);
            case (AttributeTypes)6:
                return new FileAttribute(attribute.AttributeName, (string)attribute.AttributeValue);
            case (AttributeTypes)7:
                return new PhotoAttribute(attribute.AttributeName, (string)attribute.AttributeValue);
        }
        throw new ArgumentOutOfRangeException(XorCharTransform.Transform("", 61695), XorCharTransform.Transform("", 60117));
    }

    protected RDCoordinate CreateCoordinate(string pointId, ICoordinate coordinate)
    {
        RDCoordinate rdCoordinate = (RDCoordinate)RawData.CreateRawDataCoordinate(pointId, CoordinateGuid);
        IIDCoordinate idCoordinate = coordinate as IIDCoordinate;
        // When the coordinate carries an ID, it is set to the new item's serial number, linking
        // the two before the coordinate is stored.
        if (idCoordinate != null)
        {
            idCoordinate.UniqueID = rdCoordinate.SerialNumber;
        }
        rdCoordinate.Coordinate = coordinate;
        return rdCoordinate;
    }

    /// <summary>
    /// Returns the first azimuth registered under the station ID that has the same target, an
    /// azimuth value equal under DoubleComparer, and the same azimuth type.
    /// </summary>
    private RDAzimuth FindAzimuth(string stationPointId, string pointId, double azimuth, AzimuthType azimuthType)
    {
        ArrayList azimuths = (ArrayList)azimuthsByStation[stationPointId];
        if (azimuths == null)
        {
            return null;
        }
        foreach (RDAzimuth candidate in azimuths)
        {
            if (((RDPoint)candidate).PointID == pointId
                && DoubleComparer.Equals(candidate.Azimuth, azimuth, 10)
                && candidate.AzimuthType == azimuthType)
            {
                return candidate;
            }
        }
        return null;
    }

    /// <summary>
    /// The list for a station is created the first time one of its azimuths is registered.
    /// </summary>
    private void RegisterAzimuth(RDAzimuth azimuth, RDStationBase station)
    {
        ArrayList azimuths = (ArrayList)azimuthsByStation[((RDPoint)station).PointID];
        if (azimuths == null)
        {
            azimuths = new ArrayList();
            azimuthsByStation[((RDPoint)station).PointID] = azimuths;
        }
        azimuths.Add(azimuth);
    }

    /// <summary>
    /// The orientation check runs before the reference is cleared, and after that no further
    /// observations attach to this station.
    /// </summary>
    private void FinishStation()
    {
        totalStationImporter.CheckOrientation();
        totalStationImporter = null;
    }

    /// <summary>
    /// The record's code must equal one of two values. Point names whose uppercased text starts
    /// with any of PointsFile.Labels are then excluded.
    /// </summary>
    private bool IsImportableNote(PointsFile record)
    {
        if (record.Code != XorCharTransform.Transform("", 59228) && record.Code != XorCharTransform.Transform("", 60940))
        {
            return false;
        }
        string text = record.PointName.ToUpper();
        foreach (string label in PointsFile.Labels)
        {
            if (text.IndexOf(label) == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// HasPointId, HasInstrument and HasAtmosphere share bits with Trimmed, Adjusted and Reversed,
    /// so setting one also sets its alias. AddObservation tests Adjusted and FormatStationName
    /// tests Reversed.
    /// </summary>
    [Flags]
    public enum ImportFlags : int
    {
        None = 0,
        Trimmed = 1,
        Adjusted = 2,
        Reversed = 4,
        HasPointId = Trimmed,
        HasInstrument = Adjusted,
        HasAtmosphere = Reversed,
        BacksightFromAzimuth = 8,
    }
}
