/*
 * Builds a coordinate system definition from imported records and hands it to the project's
 * coordinate system container. The base processor raises RecordProcessed for each record; records
 * that can process themselves call back into this importer and set its grid names, calibration
 * points and definition. The Apply methods then fill in datum and projection, using the first
 * suitable coordinate record in the reader's entity store as a reference. Import dialogs are
 * optional; when the reader has none, defaults are used without asking. BuildSiteCalibration and
 * ApplyScaleOnlyProjection replace the held definition, so callers should read
 * CoordinateDefinition again afterwards.
 */
using System;
using System.Collections;

using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.LogMessage;

internal class CoordinateSystemImporter : RecordProcessor
{
	public CoordinateSystemImporter(FileReader reader) : base(reader)
	{
		// Subscribing here means records only reach OnRecordProcessed once the importer exists,
		// and each starts from a fresh empty definition.
		this.RecordProcessed += new RecordHandler(this.OnRecordProcessed);
		this.Finished += new FinishedHandler(this.OnFinished);
		this.definition = new CSDefinition();
		this.progressId = 1;
	}

	public bool HasGridName
	{
		get
		{
			return this.gridName != null;
		}
	}

	private void OnRecordProcessed(RecordBase record, int index)
	{
		IItemProcessor processor = record as IItemProcessor;
		if (processor == null)
		{
			return;
		}
		// The flag is set only after Process returns, so a record that throws does not count;
		// ImportSystemChange and ApplyDefaultProjection do nothing while it is false.
		processor.Process(this, index);
		this.hasRecords = true;
	}

	private void OnFinished()
	{
	}

	/// <summary>
	/// Returns null when there are no import dialogs, so callers must treat a null geoid as "none
	/// chosen".
	/// </summary>
	private Geoid SelectGeoid()
	{
		if (this.gridName == null)
		{
			throw new ReadException(AssemblyContext.GetResourceText(XorCharTransform.Transform("0:?y~81cUx/D/!.?[f{`)g8L.:lq-Q9n2|'p)-\\\\", 60478)));
		}
		if (this.Reader.ImportDialogs != null)
		{
			return this.Reader.ImportDialogs.SelectGeoid(this.gridName);
		}
		return null;
	}

	private CSDContainer Container
	{
		get
		{
			if (this.container == null)
			{
				// Created once and cached; later Project changes are not picked up.
				this.container = CSDContainer.ProvideCSDContainer(this.Reader.Project);
			}
			return this.container;
		}
	}

	internal ISystemChangeParameter ImportSystemChange()
	{
		if (!this.hasRecords)
		{
			return null;
		}
		return this.Container.Import(this.CoordinateDefinition, this.IsImportEnabled, this.Reader.ImportDialogs);
	}

	private void ApplyDefaultProjection()
	{
		if (this.hasRecords)
		{
			string message = AssemblyContext.GetResourceText(XorCharTransform.Transform("", 62747));
			this.Reader.AddReportMessage(ReportMessageType.Information, message, 0u);
			double northing;
			double easting;
			string coordName;
			// Origin mode skips GROUND records, so this finds the first non-ground coordinate. If
			// it fails, only ground records (if any) remain, which the Geographic search below can
			// pick up.
			if (this.FindReferenceCoordinate(out northing, out easting, out coordName, ProjectionMode.Origin))
			{
				this.CoordinateDefinition.Projection.CentralLatitude = northing;
				this.CoordinateDefinition.Projection.CentralLongitude = easting;
				double falseNorthing;
				double falseEasting;
				// The false origin starts at zero and is changed only if a dialog edits it.
				falseNorthing = (falseEasting = 0.0);
				if (this.Reader.ImportDialogs != null)
				{
					this.Reader.ImportDialogs.DefaultProjectionOrigin(ref falseNorthing, ref falseEasting, northing, easting, CoordSystem.ANY, coordName);
				}
				this.CoordinateDefinition.Projection.FalseNorthing = falseNorthing;
				this.CoordinateDefinition.Projection.FalseEasting = falseEasting;
				this.CoordinateDefinition.IsDefaultProjectionOrigin = false;
			}
			else if (this.FindReferenceCoordinate(out northing, out easting, out coordName, ProjectionMode.Geographic))
			{
				this.CoordinateDefinition.Projection.CentralLatitude = 0.0;
				this.CoordinateDefinition.Projection.CentralLongitude = 0.0;
				if (this.Reader.ImportDialogs != null)
				{
					this.Reader.ImportDialogs.FalseNorthingEasting(ref northing, ref easting, coordName);
				}
				this.CoordinateDefinition.Projection.FalseNorthing = northing;
				this.CoordinateDefinition.Projection.FalseEasting = easting;
				this.CoordinateDefinition.IsDefaultProjectionFalseNorthingEasting = false;
			}
			else
			{
				// When no reference coordinate exists, the scale factor is left alone, but a
				// default datum is still replaced by the ANY datum.
				if (this.CoordinateDefinition.DefaultDatum.Equals(this.CoordinateDefinition.Datum))
				{
					this.CoordinateDefinition.Datum = CSDefinition.CreateDatum(DatumMethodID.ANY);
				}
				return;
			}
			// Both successful branches reset the scale to 1.0 and replace a default datum with the
			// ANY datum.
			this.CoordinateDefinition.Projection.ScaleFactor = 1.0;
			if (this.CoordinateDefinition.DefaultDatum.Equals(this.CoordinateDefinition.Datum))
			{
				this.CoordinateDefinition.Datum = CSDefinition.CreateDatum(DatumMethodID.ANY);
			}
		}
	}

	private void ApplyDatumGrid()
	{
		if (this.datumGridName == null)
		{
			throw new CalculationException(AssemblyContext.GetResourceText(XorCharTransform.Transform("0:?y~81cUx/D/!.?[f{`)g8L.:lq-Q9n2|'p)-\\\\", 60755)));
		}
		this.CoordinateDefinition.Datum = CSDefinition.CreateGridDatum(this.datumGridName);
		// If the grid datum can't be created and there are no dialogs, Datum stays null.
		if (this.CoordinateDefinition.Datum == null && this.Reader.ImportDialogs != null)
		{
			this.CoordinateDefinition.Datum = this.Reader.ImportDialogs.SelectDatumGrid(this.datumGridName);
			if (this.CoordinateDefinition.Datum == null)
			{
				this.CoordinateDefinition.Datum = CSDefinition.CreateDatum(DatumMethodID.ANY);
			}
		}
	}

	private void ApplyScaleOnlyProjection()
	{
		// The projection is read after the definition is replaced, so it belongs to the new
		// scale-only definition.
		this.definition = ScaleOnly.CreateScaleOnly(this.definition);
		Projection projection = this.CoordinateDefinition.Projection;
		string coordName;
		double northing;
		double easting;
		// The result is ignored: with no matching record the false northing and easting become
		// 0.0.
		this.FindReferenceCoordinate(out northing, out easting, out coordName, ProjectionMode.Default);
		double scaleFactor = projection.ScaleFactor;
		// The user may only edit the scale when the container can import the new definition.
		if (this.Reader.ImportDialogs != null && this.Container.CanImport(this.definition))
		{
			this.Reader.ImportDialogs.DefineScaleOnlyProjection(ref scaleFactor);
		}
		projection.FalseNorthing = northing;
		projection.FalseEasting = easting;
		projection.ScaleFactor = scaleFactor;
		this.definition.IsDefaultProjectionFalseNorthingEasting = false;
	}

	/// <summary>
	/// Returns the first matching coordinate in store order. GROUND records count only for Default,
	/// Geographic and Custom; ANY and GRID records are skipped only for Geographic; any other
	/// system counts in every mode. For example, a store holding a GROUND record and then a GRID
	/// record yields the GRID record for Origin, but the GROUND record for Geographic.
	/// </summary>
	private bool FindReferenceCoordinate(out double centralLat, out double centralLongitude, out string coordSystemName, ProjectionMode referenceLocation)
	{
		IEnumerator enumerator = this.Reader.EntityStore.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				RecordBase recordBase = (RecordBase)enumerator.Current;
				ICoordinateRecord record = recordBase as ICoordinateRecord;
				if (record == null)
				{
					continue;
				}
				// Records whose category DcImporter supports are skipped.
				if (DcImporter.IsSupportedKind(record.Category))
				{
					continue;
				}
				CoordSystem coordSystem = record.CoordinateSystem;
				if (coordSystem == CoordSystem.GROUND)
				{
					if (referenceLocation != ProjectionMode.Default && referenceLocation != ProjectionMode.Geographic && referenceLocation != ProjectionMode.Custom)
					{
						continue;
					}
				}
				else if (coordSystem == CoordSystem.ANY || coordSystem == CoordSystem.GRID)
				{
					if (referenceLocation == ProjectionMode.Geographic)
					{
						continue;
					}
				}
				centralLat = record.Northing5;
				centralLongitude = record.Easting5;
				coordSystemName = record.CoordName;
				return true;
			}
		}
		finally
		{
			// The enumerator is disposed only if it implements IDisposable, matching what foreach
			// would do.
			IDisposable disposable = enumerator as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		centralLat = 0.0;
		centralLongitude = 0.0;
		coordSystemName = "";
		return false;
	}

	public SiteCalibration BuildSiteCalibration()
	{
		// The new calibration replaces the definition, so CoordinateDefinition and
		// SiteCalibrationView refer to it from now on.
		SiteCalibration siteCalibration = SiteCalibration.CreateSiteCalibration(this.definition);
		siteCalibration.SiteName = "";
		this.definition = siteCalibration;
		return siteCalibration;
	}

	public CSDefinition CoordinateDefinition
	{
		get
		{
			return this.definition;
		}
		set
		{
			this.definition = value;
		}
	}

	public SiteCalibration SiteCalibrationView
	{
		get
		{
			// Null unless BuildSiteCalibration, or a setter, has installed a SiteCalibration.
			return this.definition as SiteCalibration;
		}
	}

	internal ObservationList ProjectDatabase
	{
		get
		{
			return this.Reader.EntityStore;
		}
	}

	public bool IsImportEnabled
	{
		get
		{
			return this.importEnabled;
		}
		set
		{
			this.importEnabled = value;
		}
	}

	protected bool IsBusy
	{
		get
		{
			return this.busy;
		}
		set
		{
			this.busy = value;
		}
	}

	public void SendOutput(CalibrationPoint calibrationPoint)
	{
		// While busy, the first point clears the old observations and clears the flag, so later
		// points are appended.
		if (this.IsBusy)
		{
			this.IsBusy = false;
			this.Reader.CalibrationPairSource.ClearObservations();
		}
		this.Reader.CalibrationPairSource.AddObservation(calibrationPoint);
	}

	public string GridName
	{
		set
		{
			this.gridName = value;
		}
	}

	public string DatumGridName
	{
		set
		{
			this.datumGridName = value;
		}
	}

	private CSDefinition definition;

	private CSDContainer container;

	private bool busy;

	/// <summary>
	/// Read by HasGridName and SelectGeoid; null means no grid was named.
	/// </summary>
	private string gridName;

	private string datumGridName;

	private bool hasRecords;

	/// <summary>
	/// Import starts out enabled and is passed to the container on import.
	/// </summary>
	private bool importEnabled = true;

	/// <summary>
	/// FindReferenceCoordinate treats only Default, Geographic and Custom specially; Grid and
	/// ScaleOnly filter records the same way Origin does.
	/// </summary>
	private enum ProjectionMode
	{
		Default,
		Origin,
		Geographic,
		Grid,
		ScaleOnly,
		Custom
	}
}
