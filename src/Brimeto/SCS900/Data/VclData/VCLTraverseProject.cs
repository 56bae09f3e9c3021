/*
 * Imports a survey data collector file into the project and turns its total-station setups into
 * one adjusted traverse with a report. ProcessReciprocalCircuits rebuilds a map of station pairs
 * that observe each other. FindConnectedStations ranks the next stations from that map, and the
 * main loop keeps adding the best one until no candidate is left or the route closes on its start.
 * Backsight and foresight points and azimuths are then chosen from each end's observations. The
 * traverse is adjusted and the calculator's values are copied into report objects.
 */
#region References
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Geodetic.Math;
using Brimeto.Geodetic.Reductions;
using Brimeto.Notelib;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.COGO;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.Interfaces;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Interfaces.Core;
#endregion

namespace Brimeto.SCS900.Data.VclData
{
	using Brimeto.SCS900.Framework.Data;

	public class VCLTraverseProject : VCLProject, IVCLTraverseProject
	{
		#region Fields
		/// <summary>
		/// Maps a station setup serial to the setups it shares a reciprocal circuit with. Each
		/// tuple holds the other setup's serial and whether this setup's observation of it was
		/// flagged as a backsight. It is replaced wholesale by ProcessReciprocalCircuits.
		/// </summary>
		private Dictionary<uint, List<Tuple<uint, bool>>> m_ConnectedReciprocals =
			new Dictionary<uint, List<Tuple<uint, bool>>>();

		/// <summary>
		/// Step budget for the chain search in AssignConnectedReciprocals; each top-level neighbour
		/// starts with its own copy of this value.
		/// </summary>
		private const int c_AngularReferencingDepth = 10000;
		/// <summary>
		/// Used only to turn a bearing from a coordinate inverse into an azimuth.
		/// </summary>
		private IReductions m_ReductionController;
		#endregion

		#region Methods
		public VCLTraverseProject(Project project)
			: base(project)
		{
			m_ReductionController = Factory.Create(ReductionStyles.Geodetic1);
		}

		/// <summary>
		/// Returns false with a null report when the adjustment calculator fails; otherwise fills
		/// report and returns true.
		/// </summary>
		public bool ImportDCForTraverse(string strDCFileName, TraverseAdjustmentSettings setting, out TraverseReport report)
		{
			IImporter dcImporter = new ImportCmd();
			bool dataImported = false;
			IImportedFile dcImportedFile = dcImporter.Import(
				strDCFileName,
				Project,
				Brimeto.Vce.Data.ImportInformation.GetImportInformation(Project),
				null,
				out dataImported);

			// The project is recomputed only when the importer reports that new data came in.
			if (dataImported)
			{
				using (CompEngine engine = new CompEngine(Project))
					engine.ComputeProject();
			}
			#region Initial handling (setup thru to adjustment)
			VirtualTraverse vr = new VirtualTraverse(Project);
			vr.Name = "";
			vr.AngularDistribution = setting.AngularDistribution;
			vr.ElevationDistribution = setting.VerticalDistribution;
			vr.AdjustmentType = setting.AdjustmentType;
			vr.AdjustmentMode = TraverseAdjustmentMode.Full;

			List<RDStationBase> stationsToAdd = new List<RDStationBase>();
			List<RDStationBase> connectedStations = new List<RDStationBase>();

			// Each pass rebuilds the reciprocal map, ranks candidates from the current last
			// station and appends the top one. The loop ends when FindConnectedStations yields
			// nothing, either because the route has closed on its first station or because no
			// unvisited reciprocal neighbour remains.
			while (true)
			{
				ProcessReciprocalCircuits();
				FindConnectedStations(vr, ref connectedStations);
				if (connectedStations.Count == 0)
					break;

				// On the first pass the traverse has no stations, so this picks the first total
				// station found with any reciprocal link.
				stationsToAdd.Add(connectedStations.First());
				vr.SetStations(stationsToAdd);
			}

			Point backsightPoint = vr.BackSightPoint;

			// backsightPoint is passed by ref and the helper overwrites it; it becomes null when
			// no backsight is found.
			AssignBSAzFromConnection(ref vr, ref backsightPoint);
			Point foresightPoint = vr.ForeSightPoint;
			AssignFSAzFromConnection(ref vr, ref foresightPoint);

			var tac = new TraverseAdjustmentCalculator(Project, vr);

			// Nothing below runs without a successful adjustment, because every result value is
			// read from the calculator.
			if (!tac.Process())
			{
				report = null;
				return false;
			}
			#endregion

			List<TraverseResultPoint> fixedPoints = new List<TraverseResultPoint>();
			List<TraverseResultPoint> adjustedPoints = new List<TraverseResultPoint>();

			#region Get Adjusted Points & Covert from VCE type to .NET Core type
			string cdName;
			// The position components are passed to NLLocation as Y, X, Z, while the fixed points
			// further down pass Easting, Northing, Elevation.
			foreach (KeyValuePair<Point, Tuple<RDTotalStation, ICoordinate>> kvp in tac.AdjustedPointPositions)
			{
				ICoordinate ic = kvp.Value.Item2;
				Point3D p = ic.Position;
				cdName = kvp.Key.FeatureCode.Trim();

				TraverseResultPoint point = new TraverseResultPoint(kvp.Key.Name, cdName, new NLLocation(p.Y, p.X, p.Z), false);
				adjustedPoints.Add(point);
			}

			#endregion

			#region Get Tarverse Results & Covert from VCE type to .NET Core type
			TraverseResult vceResult = new TraverseResult();

			vceResult.AngularDistribution = vr.AngularDistribution;
			vceResult.AngularMisclosure = tac.MidAngleMisclosure;
			vceResult.RawAngularMisclosure = tac.RawAngleMisclosure;
			// The report header reuses this value, so both carry the same UTC timestamp.
			vceResult.AdjustmentDateUTC = DateTime.Now.ToUniversalTime();
			vceResult.TraverseLength = tac.RawHorizontalDistance;
			vceResult.AdjustmentMode = vr.AdjustmentMode;
			vceResult.IsLatest = true;
			vceResult.IsOfficeComputed = true;

			vceResult.BacksightAzimuthUsed = tac.BacksightAzimuthUsed;
			vceResult.ForesightAzimuthUsed = tac.ForesightAzimuthUsed;
			vceResult.FirstOrientation = vr.FirstOrientationSource;
			vceResult.LastOrientation = vr.LastOrientationSource;

			double longitudinalMisclosure;
			double transversalMisclosure;
			// Each RotateMisclosure call writes both out variables. The adjusted values are copied
			// out before the raw call overwrites them, so these two calls cannot swap places with
			// the assignments that follow them.
			tac.RotateMisclosure(tac.MidEastingMisclosure, tac.MidNorthingMisclosure, out longitudinalMisclosure, out transversalMisclosure);
			vceResult.TransversalMisclosure = transversalMisclosure;
			vceResult.LongitudinalMisclosure = longitudinalMisclosure;
			tac.RotateMisclosure(tac.RawEastingMisclosure, tac.RawNorthingMisclosure, out longitudinalMisclosure, out transversalMisclosure);
			vceResult.RawTransversalMisclosure = transversalMisclosure;
			vceResult.RawLongitudinalMisclosure = longitudinalMisclosure;

			vceResult.DistanceMisclosure = tac.MidHorizontalMisclosure;
			vceResult.RawDistanceMisclosure = tac.RawHorizontalMisclosure;

			vceResult.ElevationMisclosure = tac.MidElevationMisclosure;
			vceResult.FinalElevationMisclosure = tac.FinalElevationMisclosure;

			vceResult.RawPrecision = tac.RawHorizontalPrecision;
			vceResult.HorizontalPrecision = tac.MidHorizontalPrecision;

			vceResult.ElevationPrecision = tac.MidElevationPrecision;
			vceResult.ElevationDistribution = vr.ElevationDistribution;

			vceResult.EastingMisclosure = tac.MidEastingMisclosure;
			vceResult.FinalEastingMisclosure = tac.FinalEastingMisclosure;
			vceResult.RawEastingMisclosure = tac.RawEastingMisclosure;

			vceResult.NorthingMisclosure = tac.MidNorthingMisclosure;
			vceResult.FinalNorthingMisclosure = tac.FinalNorthingMisclosure;
			vceResult.RawNorthingMisclosure = tac.RawNorthingMisclosure;

			vceResult.AdjustmentType = vr.AdjustmentType;

			vceResult.StationResults = tac.TraverseStationResults;
			vceResult.FixedPointResults = tac.FixedPointResults;
			int i;

			IConcordanceAccess cs = Project.Concordance;

			for (i = 0; i < tac.FixedPointResults.Count; i++)
			{
				// Every fixed point serial must resolve to a Point in the concordance, or the cast
				// throws.
				Point pt = (Point)cs.Lookup(tac.FixedPointResults[i].PointSerial);

				string pointId = pt.PointID;
				string fCode = pt.FeatureCode.Trim();

				TraverseResultPoint ptr = new TraverseResultPoint(pointId, fCode,
					new NLLocation(tac.FixedPointResults[i].Easting, tac.FixedPointResults[i].Northing, tac.FixedPointResults[i].Elevation), true);
				fixedPoints.Add(ptr);
			}

			#endregion

			#region Get Report Data & Covert from VCE type to .NET Core type
			TraverseReportHeader header = new TraverseReportHeader();

			header.AdjustmentDate = vceResult.AdjustmentDateUTC;
			header.AdjustmentType = vceResult.AdjustmentType;
			header.AngularDistribution = vceResult.AngularDistribution;
			header.VerticalDistribution = vceResult.ElevationDistribution;

			List<string> ss = new List<string>();

			foreach (RDStationBase stationC in vr.Stations)
				ss.Add(stationC.PointID);

			header.Stations = ss;

			header.StartingPointId = vr.FirstStation.PointID;
			header.EndPointId = vr.LastStation.PointID;

			header.BacksightPointId = vr.BackSightPoint.PointID;
			header.BacksightAzimuth = tac.BacksightAzimuthUsed;
			header.ForesightPointId = vr.ForeSightPoint.PointID;
			header.ForesightAzimuth = tac.ForesightAzimuthUsed;

			TraverseReportBeforeAdjustment tBeforeAdjustment = new TraverseReportBeforeAdjustment();
			tBeforeAdjustment.AngularMisclosureBefore = tac.RawAngleMisclosure;
			tBeforeAdjustment.EastingMisclosureBefore = tac.RawEastingMisclosure;
			tBeforeAdjustment.NorthingMisclosureBefore = tac.RawNorthingMisclosure;
			tBeforeAdjustment.VerticalMisclosureBefore = tac.RawElevationMisclosure;
			tBeforeAdjustment.HorizontalMisclosureBefore = tac.RawHorizontalMisclosure;
			// Rounded to a whole number and stripped of sign; for example, -4999.6 rounds to -5000
			// and is stored as 5000.
			tBeforeAdjustment.VerticalPrecisionBefore = Math.Abs((int)Math.Round(tac.RawElevationPrecision));

			tBeforeAdjustment.TraverseLength = tac.RawHorizontalDistance;
			tBeforeAdjustment.HorizontalPrecisionBefore = Math.Abs((int)Math.Round(tac.RawHorizontalPrecision));

			TraverseReportAfterAngularAdjustment tAfterAngularAdjustment = new
			 TraverseReportAfterAngularAdjustment();

			tAfterAngularAdjustment.AngularMisclosureMid = tac.MidAngleMisclosure;

			tAfterAngularAdjustment.EastingMisclosureMid = tac.MidEastingMisclosure;
			tAfterAngularAdjustment.NorthingMisclosureMid = tac.MidNorthingMisclosure;
			tAfterAngularAdjustment.VerticalMisclosureMid = tac.MidElevationMisclosure;
			tAfterAngularAdjustment.HorizontalMisclosureMid = tac.MidHorizontalMisclosure;
			tAfterAngularAdjustment.VerticalPrecisionMid = Math.Abs((int)Math.Round(tac.MidElevationPrecision));
			tAfterAngularAdjustment.HorizontalPrecisionMid = Math.Abs((int)Math.Round(tac.MidHorizontalPrecision));

			TraverseReportAfterDistanceAdjustment tAfterDistanceAdjustment = new
				TraverseReportAfterDistanceAdjustment();
			tAfterDistanceAdjustment.EastingMisclosureFinal = tac.FinalEastingMisclosure;
			tAfterDistanceAdjustment.NorthingMisclosureFinal = tac.FinalNorthingMisclosure;
			tAfterDistanceAdjustment.VerticalMisclosureFinal = tac.FinalElevationMisclosure;

			#region Angular Data

			List<TraverseStationRecord> aLst = new List<TraverseStationRecord>();

			// Every record except the last takes the reverse reduced distances from the next
			// station's result. The next station's horizontal reverse value goes into VtCorrection
			// and its vertical reverse value into HzCorrection. The last record keeps whatever the
			// TraverseStationRecord constructor set.
			for (int j = 0; j < vceResult.StationResults.Count; j++)
			{
				TraverseStationRecord aData = new TraverseStationRecord(vceResult.StationResults[j]);

				if (j + 1 < vceResult.StationResults.Count)
				{
					var fData = vceResult.StationResults[j + 1];
					aData.VtCorrection = fData.ReducedHzDistanceRev;
					aData.HzCorrection = fData.ReducedVtDistanceRev;
				}

				aLst.Add(aData);
			}
			#endregion

			List<StationReport> sreport = new List<StationReport>();
			for (int j = 0; j < aLst.Count; j++)
			{
				// ss[j] requires that there are no more station results than traverse stations.
				TraverseStationRecord sdata = aLst[j];

				StationReportHorizontalAdjustment h = new StationReportHorizontalAdjustment();

				h.FromStationName		=	ss[j];
				h.AzimuthAdjusted		=	sdata.AzimuthCorrection;
				h.AdjustedAzimuth		=	sdata.AzimuthAfterAdjustment;
				// The shift's X is reported as the northing and its Y as the easting.
				h.NorthingAdjustment	=	sdata.AdjustmentShift.X;
				h.AdjustedNorthing		=	sdata.PositionAfterAdjustment.X;
				h.EastingAdjustment		=	sdata.AdjustmentShift.Y;
				h.AdjustedEasting		=	sdata.PositionAfterAdjustment.Y;

				StationReportReducedHorizontalDistance hH = new StationReportReducedHorizontalDistance();

				hH.stationName						=	ss[j];
				hH.reverseDistanceHz				=	sdata.ReducedHzDistanceRev;
				hH.forwardComponentHz				=	sdata.ReducedHzDistanceFwd;
				// VtCorrection holds the next station's reverse horizontal distance set in the
				// loop above, so it serves as the reciprocal horizontal component here.
				hH.reciprocalComponentHz			=	sdata.VtCorrection;
				hH.meanedForwardDistanceHz			=	sdata.ReducedHzDistance;
				hH.forwardDifferencefromMeanHz		=	sdata.ReducedHzDistanceFwd - sdata.ReducedHzDistance;
				hH.reciprocalDifferencefromMeanHz	=	sdata.VtCorrection - sdata.ReducedHzDistance;

				StationReportReducedVerticalDistance hV = new StationReportReducedVerticalDistance();

				hV.stationName						=	ss[j];
				hV.reverseDistanceVt				=	sdata.ReducedVtDistanceRev;
				hV.forwardComponentVt				=	sdata.ReducedVtDistanceFwd;
				hV.reciprocalComponentVt			=	sdata.HzCorrection;
				hV.meanedForwardDistanceVt			=	sdata.ReducedVtDistance;
				hV.forwardDifferencefromMeanVt		=	sdata.ReducedVtDistanceFwd - sdata.ReducedVtDistance;
				// The reciprocal vertical component is negated before the mean is subtracted,
				// while the forward one is used as is.
				hV.reciprocalDifferencefromMeanVt	=	-sdata.HzCorrection - sdata.ReducedVtDistance;

				StationReportVerticalAdjustment hVert = new StationReportVerticalAdjustment();

				hVert.FromStationName		=	ss[j];
				hVert.verticalAdjustment	=	sdata.AdjustmentShift.Z;
				hVert.adjustedVertical		=	sdata.PositionAfterAdjustment.Z;

				StationReport stationReport = new StationReport();

				stationReport.m_HAdjustment		=	h;
				stationReport.m_ReducedHDReport =	hH;
				stationReport.m_ReducedVDReport =	hV;
				stationReport.m_VAdjustment		=	hVert;

				sreport.Add(stationReport);
			}

			report = new TraverseReport(header, tBeforeAdjustment, tAfterAngularAdjustment,
				tAfterDistanceAdjustment, sreport, fixedPoints, adjustedPoints);

			#endregion

			return true;
		}

		/// <summary>
		/// Returns an azimuth from the station to the given point, or NaN when none can be found.
		/// An active azimuth observation to that point takes priority. Otherwise the azimuth is
		/// derived from the coordinates of the station's own point and the target, and
		/// reciprocalUsed is set true.
		/// </summary>
		private double AssignFSAzFromConnection(RDStationBase station, Point foresightPoint,
			out bool reciprocalUsed)
		{
			reciprocalUsed = false;
			var foresightAngles =
				from obs in station.ObservationsUnsorted.OfType<RDAzimuth>()
				where obs.Status == RawDataStatus.None
				where !double.IsNaN(obs.Azimuth)
				let otherPoint = FilteredRawData.FindPoint(obs)
				where otherPoint != null
				where otherPoint.SerialNumber == foresightPoint.SerialNumber
				select obs.Azimuth;
			double fsAz = double.NaN;
			// When several azimuth observations match, the last one enumerated wins.
			foreach (double x in foresightAngles)
				fsAz = x;
			if (!double.IsNaN(fsAz))
				return fsAz;

			PointCoordinate fs = new PointCoordinate(foresightPoint);
			Point bsPoint = FilteredRawData.FindPoint(station);
			// Without the station's own point, or without horizontal coordinates on either end,
			// the method returns NaN.
			if (bsPoint == null)
				return fsAz;
			PointCoordinate bs = new PointCoordinate(bsPoint);
			if (!fs.HasHorizontal || !bs.HasHorizontal)
				return fsAz;
			Point3D backsight = bs.Position;
			NLLocation bsLocation = new NLLocation(backsight.X, bs.Position.Y);
			Point3D foresight = fs.Position;
			NLLocation fsLocation = new NLLocation(foresight.X, fs.Position.Y);
			double forwardAziTemp;
			bsLocation.Inverse(fsLocation, out forwardAziTemp);
			// If Inverse reports this value, NaN is returned and reciprocalUsed stays false.
			if (forwardAziTemp == -9.99e+27)
				return fsAz;
			// The bearing is converted to an azimuth and normalised with Angle.WholeCircle.
			fsAz = Angle.WholeCircle(m_ReductionController.ConvertBearingToAzimuth(forwardAziTemp));
			reciprocalUsed = true;
			return fsAz;
		}

		/// <summary>
		/// Refills stations with candidates for the next traverse station, in preferred order; an
		/// empty list tells the caller to stop.
		/// </summary>
		private void FindConnectedStations(VirtualTraverse traverse, ref List<RDStationBase> stations)
		{
			stations.Clear();
			// For an empty traverse, any total station with at least one reciprocal link is a
			// candidate, in raw-data order.
			if (traverse.LastStation == null)
			{
				RawDataContainer rawDataContainer = RawDataContainer.ProvideRawDataContainer((IProject)Project);
				foreach (RDTotalStation totalStation in rawDataContainer.AllRawData.OfType<RDTotalStation>())
				{
					if (!m_ConnectedReciprocals.ContainsKey(totalStation.SerialNumber))
						continue;
					List<Tuple<uint, bool>> reciprocals = m_ConnectedReciprocals[totalStation.SerialNumber];
					if (reciprocals.Count == 0)
						continue;
					stations.Add(Project.Concordance.Lookup(totalStation.SerialNumber) as RDStationBase);
				}
				return;
			}

			// A route of more than one station whose last point ID equals its first has closed, so
			// no candidates are returned.
			if (traverse.Stations.Count != 1 && traverse.LastStation.PointID == traverse.FirstStation.PointID)
				return;

			// Stations in this list are excluded from the search. The first station is used only
			// when there are no intermediate stations.
			List<uint> visitedStations = new List<uint>(traverse.IntermediateStations);
			if (visitedStations.Count == 0)
				visitedStations.Add(traverse.FirstStation.SerialNumber);

			// int.MinValue tells AssignConnectedReciprocals that it is at the top level.
			int depth = int.MinValue;
			Dictionary<uint, int> connections;
			AssignConnectedReciprocals(ref depth, visitedStations, traverse.LastStation.SerialNumber, out connections);

			List<KeyValuePair<uint, int>> sortedConnections = new List<KeyValuePair<uint, int>>(connections);
			sortedConnections.Sort(CompareConnections);
			foreach (KeyValuePair<uint, int> connection in sortedConnections)
			{
				RDStationBase station = Project.Concordance.Lookup(connection.Key) as RDStationBase;
				stations.Add(station);
			}
		}

		/// <summary>
		/// Sorts non-backsight links ahead of backsight links, and within each group puts longer
		/// chains first. For example, values {A: 3, B: -5, C: 7} sort as C, A, B.
		/// </summary>
		private int CompareConnections(KeyValuePair<uint, int> first, KeyValuePair<uint, int> second)
		{
			int firstDepth = Math.Abs(first.Value);
			int secondDepth = Math.Abs(second.Value);
			bool firstIsBackSight = first.Value < 0;
			bool secondIsBackSight = second.Value < 0;
			if (firstIsBackSight == secondIsBackSight)
				return secondDepth.CompareTo(firstDepth);
			if (firstIsBackSight)
				return 1;
			return -1;
		}

		/// <summary>
		/// For each unvisited reciprocal neighbour of pointId, stores one plus the longest chain
		/// reachable from it, negated when the link is a backsight. A neighbour whose own recursion
		/// finds nothing stores 1 (or -1). If L links forward to A, A links on to C, and L links
		/// back to B, then A gets 2 and B gets -1.
		/// </summary>
		private void AssignConnectedReciprocals(ref int depth, List<uint> visitedStations, uint pointId, out Dictionary<uint, int> connections)
		{
			connections = new Dictionary<uint, int>();
			// A station with no entry in the map contributes no connections, so it counts as a
			// chain end.
			if (!m_ConnectedReciprocals.ContainsKey(pointId))
				return;
			List<uint> nextVisitedStations = new List<uint>(visitedStations);
			nextVisitedStations.Add(pointId);
			Dictionary<uint, int> subConnections;
			foreach (Tuple<uint, bool> tuple in m_ConnectedReciprocals[pointId])
			{
				if (visitedStations.Contains(tuple.Item1))
					continue;

				// Each top-level neighbour gets a fresh copy of the budget, so one long branch
				// cannot starve its siblings.
				if (depth == int.MinValue)
				{
					int startDepth = c_AngularReferencingDepth;
					AssignConnectedReciprocals(ref startDepth, nextVisitedStations, tuple.Item1, out subConnections);
				}
				else
				{
					// Below the top level the counter is shared by ref across siblings and
					// descendants. When it reaches zero, the remaining neighbours are dropped from
					// connections.
					if (--depth <= 0)
						break;
					AssignConnectedReciprocals(ref depth, nextVisitedStations, tuple.Item1, out subConnections);
				}

				int maxDepth = 0;
				foreach (KeyValuePair<uint, int> subConnection in subConnections)
					maxDepth = Math.Max(maxDepth, Math.Abs(subConnection.Value));
				connections.Add(tuple.Item1, tuple.Item2 ? -maxDepth - 1 : maxDepth + 1);
			}
		}

		/// <summary>
		/// Rebuilds m_ConnectedReciprocals from scratch on every call. A link from P to S is
		/// recorded only when P observed S's setup, S observed P's setup, and at least one of those
		/// two observations carries a measured distance.
		/// </summary>
		private void ProcessReciprocalCircuits()
		{
			m_ConnectedReciprocals = new Dictionary<uint, List<Tuple<uint, bool>>>();
			Dictionary<uint, List<Tuple<RDTotalStation, bool, bool>>> stationConnections =
				new Dictionary<uint, List<Tuple<RDTotalStation, bool, bool>>>();
			RawDataContainer rawDataContainer = RawDataContainer.ProvideRawDataContainer((IProject)Project);

			foreach (RDTotalStation totalStation in rawDataContainer.AllRawData.OfType<RDTotalStation>())
			{
				// Dictionary.Add throws if two total stations share a serial number.
				stationConnections.Add(totalStation.SerialNumber,
					GetPreviousStationAndBackSightStatuses(totalStation));
			}
			foreach (uint prevStationSerialNumber in stationConnections.Keys)
			{
				foreach (Tuple<RDTotalStation, bool, bool> station1AndBSStatus in
					stationConnections[prevStationSerialNumber])
				{
					// The indexer requires each previous station found to be one of the
					// container's total stations; otherwise it throws KeyNotFoundException.
					// Duplicate tuples in either list produce duplicate links.
					foreach (Tuple<RDTotalStation, bool, bool> station2AndBSStatus in
						stationConnections[station1AndBSStatus.Item1.SerialNumber])
					{
						if ((station2AndBSStatus.Item1.SerialNumber == prevStationSerialNumber) &&
							(station1AndBSStatus.Item3 || station2AndBSStatus.Item3))
						{
							if (!m_ConnectedReciprocals.ContainsKey(prevStationSerialNumber))
								m_ConnectedReciprocals.Add(prevStationSerialNumber, new List<Tuple<uint, bool>>());
							m_ConnectedReciprocals[prevStationSerialNumber].Add(
								new Tuple<uint, bool>(station1AndBSStatus.Item1.SerialNumber, station1AndBSStatus.Item2));
						}
					}
				}
			}
		}

		/// <summary>
		/// Needs at least two stations. It looks for a foresight point from the last station and,
		/// if one is found, sets it with the azimuth from the first AssignFSAzFromConnection
		/// overload.
		/// </summary>
		private void AssignFSAzFromConnection(ref VirtualTraverse vr, ref Point foreSightPoint)
		{
			if (vr.Stations.Count <= 1)
				return;

			VirtualTraverse traverse = vr;
			// Both casts throw if these stations are not total station setups.
			RDTotalStation fromStation = (RDTotalStation)vr.LastStation;
			RDTotalStation stationToCheck = (RDTotalStation)vr.Stations[vr.Stations.Count - 2];
			Point newForesightPoint;
			bool isLastStation = true;

			AssignOtherConnection(traverse, fromStation, stationToCheck, foreSightPoint, out newForesightPoint, isLastStation);
			if (newForesightPoint == null)
				return;
			bool reciprocalUsed;
			double newFSAzimuth = AssignFSAzFromConnection(vr.LastStation, newForesightPoint, out reciprocalUsed);
			vr.SetForeSight(newForesightPoint, newFSAzimuth);
		}

		/// <summary>
		/// Mirrors the foresight case at the start of the traverse, using the first station and the
		/// second one.
		/// </summary>
		private void AssignBSAzFromConnection(ref VirtualTraverse vr, ref Point backSightPoint)
		{
			if (vr.Stations.Count <= 1)
				return;

			VirtualTraverse traverse = vr;
			RDTotalStation toStation = (RDTotalStation)vr.FirstStation;
			RDTotalStation stationToCheck = (RDTotalStation)vr.Stations[1];
			Point currentBackSightPoint = vr.BackSightPoint;
			bool isLastStation = false;
			bool reciprocalUsed;
			double newBSAzimuth;

			// The out argument writes straight into the caller's ref variable, so the caller sees
			// null when nothing is found.
			AssignOtherConnection(traverse, toStation, stationToCheck, currentBackSightPoint, out backSightPoint, isLastStation);
			if (backSightPoint == null)
				return;
			newBSAzimuth = AssignFSAzFromConnection(vr.FirstStation, backSightPoint, out reciprocalUsed);

			// The azimuth may be NaN when neither an azimuth observation nor coordinates give one.
			vr.SetBackSight(backSightPoint, newBSAzimuth);
		}

		/// <summary>
		/// Picks a sight point from station1's active observations that have a horizontal circle
		/// reading. The current point is kept if station1 observed it. Otherwise the last observed
		/// point is used for a foresight and the first for a backsight.
		/// </summary>
		private void AssignOtherConnection(VirtualTraverse traverse, RDTotalStation station1, RDTotalStation station2,
			Point backsightPoint, out Point otherPoint, bool isLastStation)
		{
			otherPoint = null;

			if (traverse.Stations.Count <= 1)
				return;

			// station2 must have its own occupied point, or no point is chosen; the point itself
			// is not used further.
			Point bsPoint = FindOtherPointFromPrevious(station2);

			if (bsPoint == null)
				return;

			List<Point> source = new List<Point>();
			// Points are collected once each, in observation order, using Point equality.
			foreach (RDTSObservation observation in station1.ObservationsUnsorted.OfType<RDTSObservation>())
			{
				if ((observation.Status == RawDataStatus.None) && !double.IsNaN(observation.HzCircleReading))
				{
					Point point = FilteredRawData.FindPoint((IPointIDProvider)observation);
					if (point != null && !source.Contains(point))
						source.Add(point);
				}
			}
			List<Point> candidatePoints = new List<Point>();
			foreach (Point point in source)
			{
				candidatePoints.Add(point);
				if (point.Equals(backsightPoint))
					otherPoint = point;
			}
			if (otherPoint != null)
				return;
			if (candidatePoints.Count == 0)
				return;
			if (isLastStation)
				otherPoint = candidatePoints[candidatePoints.Count - 1];
			else
				otherPoint = candidatePoints[0];
		}

		/// <summary>
		/// Each access builds a new unfiltered wrapper over the raw data, including once per
		/// observation inside the LINQ query above.
		/// </summary>
		private IRawDataAccess FilteredRawData
		{
			get
			{
				RawDataContainer rawDataContainer = RawDataContainer.ProvideRawDataContainer((IProject)Project);
				return new FilteredRawDataAccess(rawDataContainer.RawDataAccess, new IRawDataFilter[0]);
			}
		}

		/// <summary>
		/// Expands each observed point into every total station set up on it, copying the backsight
		/// and measured flags to each setup.
		/// </summary>
		private List<Tuple<RDTotalStation, bool, bool>> GetPreviousStationAndBackSightStatuses(RDTotalStation totalStation)
		{
			List<Tuple<RDTotalStation, bool, bool>> previousStations = new List<Tuple<RDTotalStation, bool, bool>>();
			foreach (Tuple<Point, bool, bool> tuple in GetPreviousStationPointAndBackSightStatuses(totalStation))
			{
				foreach (RDTotalStation rdTotalStation in FilteredRawData.GetRawData(tuple.Item1.SerialNumber).OfType<RDTotalStation>())
					previousStations.Add(new Tuple<RDTotalStation, bool, bool>(rdTotalStation, tuple.Item2, tuple.Item3));
			}
			return previousStations;
		}

		/// <summary>
		/// Returns one entry per point that this setup observed, other than its own, with the
		/// backsight flag and a measured flag. A point's first measured observation wins; an
		/// unmeasured entry is replaced only by a later measured one.
		/// </summary>
		private List<Tuple<Point, bool, bool>> GetPreviousStationPointAndBackSightStatuses(RDTotalStation totalStation)
		{
			Dictionary<uint, Tuple<Point, bool, bool>> pointStatuses = new Dictionary<uint, Tuple<Point, bool, bool>>();
			Point stationPoint = FindOtherPointFromPrevious(totalStation);
			if (stationPoint == null)
				return new List<Tuple<Point, bool, bool>>(pointStatuses.Values);

			List<string> source = new List<string>();
			// Seeding with the setup's own point ID keeps it out of the result.
			source.Add(stationPoint.PointID);
			foreach (RDTSObservation observation in totalStation.ObservationsUnsorted.OfType<RDTSObservation>())
			{
				if (observation.Status == RawDataStatus.None)
				{
					// A measured observation needs a slope distance and a use of None or
					// NonTurned.
					bool isMeasured = !double.IsNaN(observation.RawSlopeDistance) &&
						(observation.ObservationUse == RDTSObservationUse.None ||
						observation.ObservationUse == RDTSObservationUse.NonTurned);
					foreach (Point isObservedBy in Project.Concordance.GetIsObservedBy(observation.SerialNumber).OfType<Point>())
					{
						if (!source.Contains(isObservedBy.PointID))
						{
							// Once a measured entry exists it is kept, and later unmeasured
							// observations never overwrite an entry.
							if (pointStatuses.ContainsKey(isObservedBy.SerialNumber))
							{
								Tuple<Point, bool, bool> tuple = pointStatuses[isObservedBy.SerialNumber];
								if (tuple.Item3)
									continue;
								if (!isMeasured)
									continue;
								pointStatuses[isObservedBy.SerialNumber] = new Tuple<Point, bool, bool>(isObservedBy, observation.IsBackSight, isMeasured);
								source.Add(isObservedBy.PointID);
								continue;
							}
							pointStatuses.Add(isObservedBy.SerialNumber, new Tuple<Point, bool, bool>(isObservedBy, observation.IsBackSight, isMeasured));
							if (isMeasured)
								source.Add(isObservedBy.PointID);
						}
					}
				}
			}
			return new List<Tuple<Point, bool, bool>>(pointStatuses.Values);
		}

		/// <summary>
		/// Returns the first point linked to the setup whose point ID equals the setup's own, or
		/// null when none matches.
		/// </summary>
		private Point FindOtherPointFromPrevious(RDTotalStation rdTotalStation)
		{
			foreach (Point point in Project.Concordance.GetIsObservedBy(rdTotalStation.SerialNumber).OfType<Point>())
			{
				if (point.PointID == rdTotalStation.PointID)
					return point;
			}
			return null;
		}

		#endregion
	}
}
