/*
 * Turns a stream of imported station, orientation and observation records into raw data objects
 * for one total-station setup. The constructor builds the station record from the instrument
 * location at once. After that, ImportPoint and ImportObservation open a new orientation on that
 * station whenever one is needed and attach observations to it. A hashtable links each imported
 * face observation to its raw data object, so a later backsight or MTA parent can collect its
 * children; children must therefore be imported before their parent. Each new orientation first
 * closes the previous one, which may log information messages about a sequence that had no
 * backsight.
 */
using System;
using System.Collections;
using Brimeto.Geodetic.Optical;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;
using Brimeto.Vce.Interfaces.RawData;
using Brimeto.Vce.Data.RawData;
using LogMessage = Brimeto.Vce.Data.LogMessage;
using Brimeto.Vce.Interfaces.Units;
using Brimeto.SCS900.Resources;

// Creates and builds the orientation records
class TotalStationImporter
{
    #region Class Constants and Enumerations

    #endregion

    /// <summary>
    /// Shared importer context that supplies the raw data block, reader log, duplication helper,
    /// units and job settings; every method here reads it.
    /// </summary>
    private readonly DcImporter m_context;
    private readonly RDTotalStation m_rawDataTotalStation;
    /// <summary>
    /// Orientation currently being filled. It stays null until ImportPoint or the first
    /// ImportObservation creates one, and it is replaced each time SetInformation runs.
    /// </summary>
    private RDTSOrientation m_rawDataOrientation;
    /// <summary>
    /// Maps a source observation to the raw data object made from it. Face observations add
    /// entries; backsight and MTA parents remove their children's entries and add their own. A
    /// missing key returns null from the Hashtable indexer.
    /// </summary>
    private Hashtable m_hsMappingIBasicObsToRawDataObs = new Hashtable();
    /// <summary>
    /// Text of the last warning written by ImportObservation, kept so the same warning is not
    /// logged twice in a row.
    /// </summary>
    private string m_lastMessage = string.Empty;
    /// <summary>
    /// Point name and back azimuth of the latest orientation, used to build a backsight when none
    /// was observed.
    /// </summary>
    private string m_lastRawDataObservationPtNumber = string.Empty;
    /// <summary>
    /// Stays NaN until SetInformation stores the first orientation's back azimuth.
    /// </summary>
    private double m_lastRawDataObservationBackAzimuth = double.NaN;

    #region Construction

    public TotalStationImporter(DcImporter context, IInstrumentLocation filter)
    {
        m_context = context;
        // m_context must be assigned first, because building the station goes through Context and
        // RawDataBlock.
        m_rawDataTotalStation = CreateAndFillRdtsFromRawDataSet(filter);
    }

    #endregion

    #region Properties

    public DcImporter Context
    {
        get { return m_context; }
    }

    public RawDataBlock RawDataBlock
    {
        get { return Context.RawData; }
    }

    public RDTotalStation TotalStation
    {
        get { return m_rawDataTotalStation; }
    }

    #endregion

    #region Public Methods

    public void ImportPoint(TerrObservationBase azInfo)
    {
        try
        {
            // The value is read only to trigger validation; a ValidationException here means the
            // record has no usable backsight angle.
            _ = azInfo.MeanAngle;
        }
        catch (ValidationException)
        {
            // Logs a warning and returns without creating an orientation, so the current
            // orientation (possibly null) stays in use.
            Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Warning, AssemblyContext.GetResourceText(Ids.MtaStationsWithoutBacksight), 0);
            return;
        }
        // A record with an empty Description2 and a NaN mean angle carries nothing to orient with,
        // so it is skipped without a message.
        if (azInfo.Description2 == "" && double.IsNaN(azInfo.MeanAngle))
        {
            return;
        }

        SetInformation(Context.FormatStationName(azInfo), azInfo.MeanAngle);

        // Registers the new orientation under the record's flags so the duplication helper can
        // relate later imports of the same record to it.
        Context.DuplicationHelper.AddImportID(azInfo.Flags, m_rawDataOrientation);
    }

    private void SetInformation(string rawDataPoint, double backAzimuth)
    {
        // Closes the previous orientation before replacing it, so its report messages still refer
        // to the old sequence.
        CheckOrientation();
        m_rawDataOrientation = (RDTSOrientation)RawDataBlock.CreateRawData(typeof(RDTSOrientation).GetGUID());
        m_rawDataTotalStation.AddOrientation(m_rawDataOrientation);

		// These values are kept after the orientation is created so ImportObservation can later
		// build a backsight from them.
		m_lastRawDataObservationPtNumber = rawDataPoint;
        m_lastRawDataObservationBackAzimuth = backAzimuth;
    }

    public void ImportObservation(IObservationInfo observation)
    {
        bool addForwardObs = false;
        string lastObsPtNum = string.Empty;
        // With no orientation open, the observation itself must supply one; its horizontal circle
        // reading becomes the back azimuth.
        if (m_rawDataOrientation == null)
        {
            if (!observation.IsEnabled(GeometryKind.HzCircleReading))
            {
                // Without a horizontal reading there is no angle to orient with, so the import
                // stops with a ReadException.
                throw new ReadException(AssemblyContext.GetResourceText(Ids.DuplicateBacksightObservations));
            }

            string stationPtNum = observation.Name;
            double azimuth = observation.GetValue(GeometryKind.HzCircleReading);
            SetInformation(stationPtNum, azimuth);
            if (observation is RecordBase)
            {
                Context.DuplicationHelper.AddImportID(((RecordBase)observation).Flags, m_rawDataOrientation);
            }
        }

        // A face observation that arrives while the orientation still has no backsight is handled
        // as a missing-backsight case. The last import is undone before any replacement backsight
        // is added.
        bool missingBacksight = (observation.Kind == ObservationType.Face1 || observation.Kind == ObservationType.Face2) && m_rawDataOrientation.BacksightObservations.Count == 0;
        if (missingBacksight)
        {
            Context.UndoLastImport();
        }

        bool backsightFromAzimuth = (Context.Flags & DcImporter.ImportFlags.BacksightFromAzimuth) != 0;
        // When the BacksightFromAzimuth flag is set, an invalid observation in the
        // missing-backsight case is replaced by a backsight built from the stored point name and
        // back azimuth. This needs a previous orientation with a point name.
        if (backsightFromAzimuth && !observation.IsValid && missingBacksight && m_lastRawDataObservationPtNumber != string.Empty)
        {
            var backsightObs = (RDTSObservation)RawDataBlock.CreateRawDataObs(m_rawDataTotalStation, typeof(RDTSObservation).GetGUID(), m_lastRawDataObservationPtNumber);
            if (observation is RecordBase)
            {
                Context.DuplicationHelper.AddImportID(((RecordBase)observation).Flags, backsightObs);
            }

            if (observation.Kind == ObservationType.Face1)
            {
                backsightObs.SetHzCircleReading(m_lastRawDataObservationBackAzimuth);
                backsightObs.SetObservationType(RDTSObservationType.Normal);
            }
            else
            {
                // A Face2 reading differs from the Face1 direction by half a circle, in radians.
                // For example, a back azimuth of 1.0 gives about −2.1416. The result is not
                // wrapped into a positive range here.
                backsightObs.SetHzCircleReading(m_lastRawDataObservationBackAzimuth - Math.PI);
                backsightObs.SetObservationType(RDTSObservationType.Reversed);
            }

            m_rawDataTotalStation.CurrentOrientation.SetBacksightObservation(backsightObs);
            addForwardObs = true;
            lastObsPtNum = m_lastRawDataObservationPtNumber;
        }

        var rawDataObs = AddExtendedImportablePropertiesToRawDataObservation(observation);
        // The serial number is pushed only after conversion, so the warning below can use the
        // serial number of the new raw observation.
        Context.PushSerialNumber(rawDataObs);

        // Without the azimuth flag, an invalid face observation in an orientation with no
        // backsight becomes the backsight itself.
        if (!backsightFromAzimuth && !observation.IsValid && m_rawDataOrientation.BacksightObservations.Count == 0 && rawDataObs is RDTSObservation)
        {
            addForwardObs = true;
            lastObsPtNum = observation.Name;
            m_rawDataTotalStation.CurrentOrientation.SetBacksightObservation((RDTSObservation)rawDataObs);
        }

        if (addForwardObs)
        {
            string info = string.Format(AssemblyContext.GetResourceText(Ids.ObservationsIsNotAddedToRawDataAsAnotherObservationIsBackSightIsUsed),
                                        m_rawDataTotalStation.PointID, lastObsPtNum);
            // Consecutive identical warnings, such as several observations to the same station and
            // point, are logged only once. A different warning in between lets the first one be
            // logged again.
            if (info != m_lastMessage)
            {
                m_lastMessage = info;
                Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Warning, info, ((RDTSObservation)rawDataObs).SerialNumber);
            }
        }
    }

	/// <summary>
	/// Public entry that closes the current orientation. SetInformation calls it before each new
	/// orientation is created.
	/// </summary>
	public void CheckOrientation()
	{
		FinishPrevRawDataOrientation();
	}

    #endregion

    #region Private Methods

	private void FinishPrevRawDataOrientation()
	{
        // Information is logged only when the previous orientation has observations but no
        // backsight. Its first forward observation is then named as the reference.
        RDTSOrientation prevObs = m_rawDataOrientation;

        // 
        // Check that there is a previous sequence
        if (prevObs == null) return;

        // If the sequence don't contain any observations there is nothing to report
        if (prevObs.Observations.Count == 0) return;

        // A sequence that has a back-sight needs no report
        if (prevObs.BacksightObservations.Count != 0) return;

		RDTSObservation firstForwardObs = prevObs.Observations[0];
		Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Information, string.Format(AssemblyContext.GetResourceText(Ids.InformationObservationsIsNotAddedToRawDataAsAnotherObservationIsBackSightIsUsed),
																		  m_rawDataTotalStation.PointID, firstForwardObs.PointID),
																		  0);

        // The second message is added only when that first observation has a horizontal reading,
        // formatted with the job's azimuth units.
        if (!double.IsNaN(firstForwardObs.HzCircleReading))
        {
            Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Information, string.Format(AssemblyContext.GetResourceText(Ids.InformationStationObservationsApplyingOrientationOf0),
                                                                           m_rawDataTotalStation.PointID,
                                                                           Context.Units.Azimuth.Format(firstForwardObs.HzCircleReading)),
                                                                           0);
        }
    }

    #region Creation of extended Raw Data Observations

    /// <summary>
    /// Converts an observation type to the raw data observation type
    /// </summary>
    private RDTSObservationType ConvertObservationType(ObservationType obsType)
    {
        // Only Face1 and Face2 map to raw types. The one caller reaches this only for those two
        // kinds, so the exception covers any other value.
        switch ((ObservationType)obsType)
        {
            case ObservationType.Face1:
                return RDTSObservationType.Normal;
            case ObservationType.Face2:
                return RDTSObservationType.Reversed;
            default:
                throw new InvalidOperationException(AssemblyContext.GetResourceText(Ids.InvalidObservationTypeFoundWhileConvertingBeforeAdding));
        }
    }

    private object AddExtendedImportablePropertiesToRawDataObservation(IObservationInfo observation)
    {
        // Backsight parent: every item must already have a raw object in the map, because a
        // missing child throws. Each child is moved under the new mean turned angle and its map
        // entry is removed, so the child cannot be attached twice.
        if (observation.Kind == ObservationType.BackSight)
        {
            RDMeanTurnedAngle rdObs = (RDMeanTurnedAngle)RawDataBlock.CreateRawDataObs(m_rawDataTotalStation, typeof(RDMeanTurnedAngle).GetGUID(), observation.Name);

            if (observation is RecordBase)
            {
                Context.DuplicationHelper.AddImportID(((RecordBase)observation).Flags, rdObs);
            }

            foreach (IObservationInfo t0 in observation.Items)
            {
                var rdObsT0 = (RDGenericObs)m_hsMappingIBasicObsToRawDataObs[t0];

                if (rdObsT0 == null)
                {
                    throw new ApplicationException(AssemblyContext.GetResourceText(Ids.ChildOfAMeanTurnedAngleObservationCouldNotFoundToUseWhileAddingUseToTheParent));
                }

                rdObs.AddObservation(rdObsT0);
                m_hsMappingIBasicObsToRawDataObs.Remove(t0);
            }

            // The parent is registered in turn, so an enclosing record can find it.
            m_hsMappingIBasicObsToRawDataObs[observation] = rdObs;

            return rdObs;
        }
        if (observation.Kind == ObservationType.MTA)
        {
            // For MTA check if this observation already been added.
            foreach (IObservationInfo t0 in observation.Items)
            {
                if (!(t0 is TerrObservationRecord8)) continue;
            
                var rdObsT0 = m_hsMappingIBasicObsToRawDataObs[t0] as RDMeanTurnedAngle;

                // fond one of the MTAs sub observations that has been generated
                if (rdObsT0 != null)
                {
                    // then reuse it, as being a MTA all observations MUST be part of it, even if an error is present
                    return rdObsT0;
                }
            }

            // This is not part of an already processed MTA so lets create it!
            RDMeanTurnedAngle rdObs = (RDMeanTurnedAngle)RawDataBlock.CreateRawDataObs(m_rawDataTotalStation, typeof(RDMeanTurnedAngle).GetGUID(), observation.Name);

            if (observation is RecordBase)
            {
                Context.DuplicationHelper.AddImportID(((RecordBase)observation).Flags, rdObs);
            }

            // Only TerrObservationRecord4 items are attached as children here; other item types
            // are skipped.
            foreach (IObservationInfo t0 in observation.Items)
            {
                if (!(t0 is TerrObservationRecord4)) continue;

                var rdObsT0 = (RDGenericObs)m_hsMappingIBasicObsToRawDataObs[t0];

                if (rdObsT0 == null)
                {
                    throw new ApplicationException(AssemblyContext.GetResourceText(Ids.ChildOfAMeanTurnedAngleObservationCouldNotFoundToUseWhileAddingUseToTheParent));
                }

                rdObs.AddObservation(rdObsT0);
                m_hsMappingIBasicObsToRawDataObs.Remove(t0);
            }

            m_hsMappingIBasicObsToRawDataObs[observation] = rdObs;
        	
            return rdObs;
        }
        // Face observations become RDTSObservation objects with target, angle, distance and
        // accuracy values copied from the source when present.
        if (observation.Kind == ObservationType.Face1 || observation.Kind == ObservationType.Face2)
        {
			var rdObs = (RDTSObservation)RawDataBlock.CreateRawDataObs(m_rawDataTotalStation, typeof(RDTSObservation).GetGUID(), observation.Name);

			if (observation is RecordBase)
			{
				Context.DuplicationHelper.AddImportID(((RecordBase)observation).Flags, rdObs);
			}

			if (observation.Source != null)
            {
                // Source values are read by position: the first is the target height, measured as
                // a vertical distance, the second the prism constant and the third the prism
                // offset.
                rdObs.SetRawTargetHeight(observation.Source.FirstValue);
                rdObs.SetHeightMeasurementMethod(HeightMeasurementMethod.VerticalDistance);
                rdObs.SetPrismConstant(observation.Source.SecondValue);
                rdObs.SetPrismOffset(observation.Source.ThirdValue);
            }
            else
            {
                // Without source data the target values are left unset and an information message
                // records this under the observation's serial number.
                Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Information, string.Format(AssemblyContext.GetResourceText(Ids.ObservationsDidNotHaveAnyInformationAboutHeightObservedConstantedNeigiboursApplied),
                                                                                 m_rawDataTotalStation.PointID, observation.Name), rdObs.SerialNumber);
            }

            if (observation.IsEnabled(GeometryKind.EdmDistance))
            {
                rdObs.SetEDMDistance(observation.GetValue(GeometryKind.EdmDistance));
            }

            if (observation.IsEnabled(GeometryKind.VtCircleReading))
            {
                rdObs.SetVCircleReading(observation.GetValue(GeometryKind.VtCircleReading));

                // The reading is checked after it is set, so a NaN stored by the setter is
                // reported as a possibly missing observation.
                if (double.IsNaN(rdObs.VtCircleReading))
                {
                    Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Warning, AssemblyContext.GetResourceText(Ids.VtCircleReading0IsNOTAValidValueTheObservationMightBeMISSING), rdObs.SerialNumber);
                }
            }

            if (observation.IsEnabled(GeometryKind.HzCircleReading))
            {
                rdObs.SetHzCircleReading(observation.GetValue(GeometryKind.HzCircleReading));

                if (double.IsNaN(rdObs.HzCircleReading))
                {
                    Context.Reader.AddReportMessage(LogMessage.ReportMessageType.Warning, AssemblyContext.GetResourceText(Ids.WarningHzCircleReading0IsNOTAValidValueTheObservationMightBeMissing), rdObs.SerialNumber);
                }
            }

            if (observation.IsEnabled(GeometryKind.HzStdDev))
            {
                rdObs.SetHzAngleStdDev(observation.GetValue(GeometryKind.HzStdDev));
            }

            if (observation.IsEnabled(GeometryKind.VtStdDev))
            {
                rdObs.SetVAngleStdDev(observation.GetValue(GeometryKind.VtStdDev));
            }

            //Calculate distStdDev (use ppms if any)
            double ppm = double.NaN;

            if (observation.IsEnabled(GeometryKind.DistPpm))
            {
                ppm = observation.GetValue(GeometryKind.DistPpm);
            }

            if (observation.IsEnabled(GeometryKind.DistStdDev))
            {
                rdObs.SetDistStdDev(observation.GetValue(GeometryKind.DistStdDev));

                // The ppm part is scaled by the EDM distance and added to the base standard
                // deviation. For example, if the ppm value arrives as 2e-6, a 0.002 base and a 500
                // distance give 0.002 + 0.001 = 0.003. If either the distance or the ppm is NaN,
                // the base value stays as it is.
                if (!double.IsNaN(rdObs.EDMDistance) && !double.IsNaN(ppm))
                {
                    rdObs.SetDistStdDev(rdObs.DistStdDev + rdObs.EDMDistance * ppm);
                }
            }

            rdObs.SetObservationType(ConvertObservationType(observation.Kind));

            if (observation is IFeatureCodeProviderRecord)
            {
                Context.AddFeatureCodes((IFeatureCodeProviderRecord)observation, rdObs);
            }

            IQualifiedObservation extendedObservation = null;

            // Only the two record types that carry a quality category are treated as qualified
            // observations; others keep their default quality and status.
            if (observation is TerrObservationRecord4)
            {
                extendedObservation = observation as TerrObservationRecord4;
            }
            else if (observation is TerrObservationRecord8)
            {
                extendedObservation = observation as TerrObservationRecord8;
            }

            if (extendedObservation != null)
            {
                rdObs.Quality = extendedObservation.Quality;

                // Categories accepted by IsSupportedKind mark the observation Missing, and the
                // Unused category marks it Unused. Any other category leaves the status as it was
                // created.
                if (DcImporter.IsSupportedKind(extendedObservation.Category))
                {
                    rdObs.Status = RawDataStatus.Missing;
                }
                else if (extendedObservation.Category == FeatureCodeKind.Unused)
                {
                    rdObs.Status = RawDataStatus.Unused;
                }

                // A Check category makes this observation the current orientation's backsight, in
                // addition to the status set above.
                if (extendedObservation.Category == FeatureCodeKind.Check)
                {
                    m_rawDataTotalStation.CurrentOrientation.SetBacksightObservation(rdObs);
                }
            }

        	// Registered so a later backsight or MTA parent can take this observation as a child.
        	m_hsMappingIBasicObsToRawDataObs[observation] = rdObs;

        	return rdObs;
        }

        // Kinds other than backsight, MTA and the two faces produce no raw object.
        return null;
    }

    /// <summary>
    /// Returns Suspicious only for the Missing tag and Accepted for every other tag.
    /// </summary>
    private ObservationQuality GetObservationQuality(IQualifiedObservation obs)
    {
        if (obs == null)
            throw new ArgumentException(AssemblyContext.GetResourceText(Ids.IllegalObservationElementNullElementException));

        FeatureCodeKind tag = GetObservationTag(obs);

        if (tag == FeatureCodeKind.Missing)
            return ObservationQuality.Suspicious;
        else
            return ObservationQuality.Accepted;
    }

    /// <summary>
    /// The Unused tag is checked before the removed tags, so it wins. Any tag that is neither
    /// Unused nor in the removed list gives Active.
    /// </summary>
    private RawDataStatus GetRawDataStatus(IQualifiedObservation obs)
    {
        if (obs == null)
        {
            throw new ArgumentException(AssemblyContext.GetResourceText(Ids.IllegalObservationElementNullElementException));
        }

        FeatureCodeKind tag = GetObservationTag(obs);

        if (tag == FeatureCodeKind.Unused)
        {
            return RawDataStatus.Unused;
        }

        if (IsRemovedObservation(obs))
        {
            return RawDataStatus.Missing;
        }

        return RawDataStatus.Active;
    }

    /// <summary>
    /// Exact type comparison is used, so a subclass of either record type falls through to Normal.
    /// </summary>
    private FeatureCodeKind GetObservationTag(IQualifiedObservation obs)
    {
        if (obs == null)
            throw new ArgumentException(AssemblyContext.GetResourceText(Ids.IllegalObservationElementNullElementException));

        if (obs.GetType() == typeof(TerrObservationRecord8))
        {
            return ((TerrObservationRecord8)obs).QualityCode;
        }
        else if (obs.GetType() == typeof(TerrObservationRecord4))
        {
            return ((TerrObservationRecord4)obs).Status;
        }
        else
        {
            return FeatureCodeKind.Normal;
        }
    }

    private bool IsRemovedObservation(IQualifiedObservation obs)
    {
        if (obs == null)
        {
            throw new ArgumentException(AssemblyContext.GetResourceText(Ids.IllegalObservationElementNullElementException));
        }

        FeatureCodeKind tag = GetObservationTag(obs);

        // Returns true for the three removed tags and for both side-shot tags; every other tag
        // returns false.
        switch (tag)
        {
            case FeatureCodeKind.NormalRemoved: return true;
            case FeatureCodeKind.CheckRemoved: return true;
            case FeatureCodeKind.SideShot: return true;
            case FeatureCodeKind.SideShotRemoved: return true;
            case FeatureCodeKind.MissingRemoved: return true;
            default: return false;
        }
    }
    #endregion

    /// <summary>
    /// Creates and fills the <see cref="RDTotalStation"/> according to the information in the <see cref="IInstrumentLocation"/>
    /// </summary>
    /// <param name="filter">
    /// An <see cref="IInstrumentLocation"/> containing the station, environment and
    /// instrument information used while filling the <see cref="RDTotalStation"/>
    /// </param>
    /// <returns>
    /// A <see cref="RDTotalStation"/> with all information filled in.
    /// </returns>
    private RDTotalStation CreateAndFillRdtsFromRawDataSet(IInstrumentLocation filter)
    {
        // The station is created in the context's raw data block and registered with the
        // duplication helper when the location comes from a record.
        RDTotalStation rawDataTS = (RDTotalStation)RawDataBlock.CreateRawData(typeof(RDTotalStation).GetGUID());

        if (filter is RecordBase)
        {
            //register it in the duplication handler
            Context.DuplicationHelper.AddImportID(((RecordBase)filter).Flags, rawDataTS);
        }

        rawDataTS.PointID = filter.Name;

        rawDataTS.RawInstrumentHeight = filter.Easting;
        rawDataTS.HeightMethod = HeightMeasurementMethod.VerticalDistance;

        if (!double.IsNaN(filter.Northing))
        {
            rawDataTS.ScaleFactor = filter.Northing;
        }

        // Atmospheric values and refraction come from the location's bounds when present.
        // Otherwise refraction comes from the job's correction factor, but only when heights are
        // enabled.
        if (filter.Bounds != null)
        {
            rawDataTS.Pressure = filter.Bounds.Pressure;
            rawDataTS.Temperature = filter.Bounds.Temperature;
            rawDataTS.SlopeDistanceAthmospericPPMCorrection = filter.Bounds.Ppm;
            rawDataTS.RefractionCoefficient = filter.Bounds.Refraction;
        }
        else
        {
            if (Context.JobInfo.IsHeightEnabled)
            {
                rawDataTS.RefractionCoefficient = Context.JobInfo.CorrectionFactor;
            }
        }

        // With no refraction coefficient, curvature and refraction corrections are both turned
        // off.
        if (Double.IsNaN(rawDataTS.RefractionCoefficient))
        {
            rawDataTS.ApplyCurvature = false;
            rawDataTS.ApplyRefraction = false;
        }
        else
        {
            // The chained assignment sets ApplyRefraction to the job's height flag and applies the
            // same value to ApplyCurvature, so the two are always switched together.
            bool applyCurveRefract =
            rawDataTS.ApplyRefraction = Context.JobInfo.IsHeightEnabled;
            rawDataTS.ApplyCurvature = applyCurveRefract;
        }

        // Instrument constants are copied only when the location carries an instrument; otherwise
        // the station keeps the instrument's defaults.
        if (filter.Instrument != null)
        {
            rawDataTS.Instrument.Model = filter.Instrument.Model;
            rawDataTS.Instrument.HzCollimation = filter.Instrument.HzCollimation;
            rawDataTS.Instrument.EDMOffsetCorrection = filter.Instrument.EdmOffsetCorrection;
            rawDataTS.Instrument.JConstant = filter.Instrument.JConstant;
            rawDataTS.Instrument.InstrumentMountType = filter.Instrument.InstrumentMountType;
            rawDataTS.Instrument.NConstant = filter.Instrument.NConstant;
            rawDataTS.Instrument.VCollimation = filter.Instrument.VCollimation;
        }

        return rawDataTS;
    }

    #endregion
}
