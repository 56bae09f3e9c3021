using System;
using System.Collections;

using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.LogMessage;

internal class CoordinateSystemImporter : RecordProcessor
{
	public CoordinateSystemImporter(FileReader d) : base(d)
	{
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

	private void OnRecordProcessed(RecordBase d, int e)
	{
		IItemProcessor processor = d as IItemProcessor;
		if (processor == null)
		{
			return;
		}
		processor.Process(this, e);
		this.hasRecords = true;
	}

	private void OnFinished()
	{
	}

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
			double num;
			double num2;
			string text;
			if (this.FindReferenceCoordinate(out num, out num2, out text, ProjectionMode.Origin))
			{
				this.CoordinateDefinition.Projection.CentralLatitude = num;
				this.CoordinateDefinition.Projection.CentralLongitude = num2;
				double num3;
				double num4;
				num3 = (num4 = 0.0);
				if (this.Reader.ImportDialogs != null)
				{
					this.Reader.ImportDialogs.DefaultProjectionOrigin(ref num3, ref num4, num, num2, CoordSystem.ANY, text);
				}
				this.CoordinateDefinition.Projection.FalseNorthing = num3;
				this.CoordinateDefinition.Projection.FalseEasting = num4;
				this.CoordinateDefinition.IsDefaultProjectionOrigin = false;
			}
			else if (this.FindReferenceCoordinate(out num, out num2, out text, ProjectionMode.Geographic))
			{
				this.CoordinateDefinition.Projection.CentralLatitude = 0.0;
				this.CoordinateDefinition.Projection.CentralLongitude = 0.0;
				if (this.Reader.ImportDialogs != null)
				{
					this.Reader.ImportDialogs.FalseNorthingEasting(ref num, ref num2, text);
				}
				this.CoordinateDefinition.Projection.FalseNorthing = num;
				this.CoordinateDefinition.Projection.FalseEasting = num2;
				this.CoordinateDefinition.IsDefaultProjectionFalseNorthingEasting = false;
			}
			else
			{
				if (this.CoordinateDefinition.DefaultDatum.Equals(this.CoordinateDefinition.Datum))
				{
					this.CoordinateDefinition.Datum = CSDefinition.CreateDatum(DatumMethodID.ANY);
				}
				return;
			}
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
		this.definition = ScaleOnly.CreateScaleOnly(this.definition);
		Projection projection = this.CoordinateDefinition.Projection;
		string text;
		double num;
		double num2;
		this.FindReferenceCoordinate(out num, out num2, out text, ProjectionMode.Default);
		double scaleFactor = projection.ScaleFactor;
		if (this.Reader.ImportDialogs != null && this.Container.CanImport(this.definition))
		{
			this.Reader.ImportDialogs.DefineScaleOnlyProjection(ref scaleFactor);
		}
		projection.FalseNorthing = num;
		projection.FalseEasting = num2;
		projection.ScaleFactor = scaleFactor;
		this.definition.IsDefaultProjectionFalseNorthingEasting = false;
	}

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

	public void SendOutput(CalibrationPoint d)
	{
		if (this.IsBusy)
		{
			this.IsBusy = false;
			this.Reader.CalibrationPairSource.ClearObservations();
		}
		this.Reader.CalibrationPairSource.AddObservation(d);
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

	private string gridName;

	private string datumGridName;

	private bool hasRecords;

	private bool importEnabled = true;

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
