#region

using System;
using Brimeto.Geodetic.Math;
using Brimeto.Notelib.Units;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.COGO;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Data.Settings;

#endregion

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Wraps <see cref="ITransformer"/> and provides helper methods to transform coordinates and vectors
    /// </summary>
    public class Transformer
    {
        /// <summary>
        /// The azimuth rotation.
        /// </summary>
        private readonly double azimuthRotation;

        /// <summary>
        /// The is sea level reduction.
        /// </summary>
        private readonly bool isSeaLevelReduction;

        /// <summary>
        /// The CSD.
        /// </summary>
        private readonly CSDefinition csd;

        /// <summary>
        /// CoordinateSystemDefinition / Datum
        /// </summary>
        private readonly SevenParameterTrafo datumTransGlobal2Local;

        /// <summary>
        /// The iTransformer.
        /// </summary>
        private readonly ITransformer iTransformer;

        /// <summary>
        /// The comp settings.
        /// </summary>
        private readonly CompSettings compSettings;

        /// <summary>
        /// The computation default settings.
        /// </summary>
        private readonly ComputationDefaultSettings computationDefaultSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Transformer"/> class.
        /// </summary>
        public Transformer(CSDefinition csd,
            CompSettings compSettings, ComputationDefaultSettings computationDefaultSettings, SevenParameterTrafo datumTransGlobal2GPS,
            double azimuthRotation, bool applySeaLevelReduction)
        {
            this.iTransformer = new
                FallbackTransformer(VclTraverseSettings.ScaleFactor, VclTraverseSettings.AzimuthFormats,
                    VclTraverseSettings.GridCoordinate);
            if (this.iTransformer == null)
            {
                throw new InvalidOperationException();
            }

            this.compSettings = compSettings;
            this.csd = csd;
            this.azimuthRotation = azimuthRotation;
            this.isSeaLevelReduction = applySeaLevelReduction;
            this.datumTransGlobal2Local = datumTransGlobal2GPS;
            this.computationDefaultSettings = computationDefaultSettings;
        }

        /// <summary>
        /// Gets ComputationDefaultSettings.
        /// </summary>
        public ComputationDefaultSettings ComputationDefaultSettings
        {
            get
            {
                return this.computationDefaultSettings;
            }
        }

        /// <summary>
        /// Gets CompSettings.
        /// </summary>
        public CompSettings CompSettings
        {
            get
            {
                return this.compSettings;
            }
        }

        /// <summary>
        /// Gets ITransformer.
        /// </summary>
        public ITransformer ITransformer
        {
            get
            {
                return this.iTransformer;
            }
        }

        /// <summary>
        /// Gets CSD.
        /// </summary>
        public CSDefinition CSD
        {
            get
            {
                return this.csd;
            }
        }

        /// <summary>
        /// Gets AzimuthRotation.
        /// </summary>
        public double AzimuthRotation
        {
            get
            {
                return this.azimuthRotation;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ApplySeaLevelReduction.
        /// </summary>
        public bool ApplySeaLevelReduction
        {
            get
            {
                return this.isSeaLevelReduction;
            }
        }

        /// <summary>
        /// Converts grid northing/easting to local horizontal coordinates.
        /// </summary>
        /// <param name="cc">The northing/easting to be converted.</param>
        /// <param name="toCoordinate">The converted coordinate.</param>
        /// <exception cref="ArgumentException">When cc is not a grid coordinate with a horizontal component.</exception>
        public void TransformNEtoLocalLL(ICoordinate cc, out double[] toCoordinate)
        {
            if (cc.CoordSystem != CoordSystem.CoordSystem_Xy || !cc.HasHorizontal)
            {
                throw new ArgumentException();
            }

            ResultCoordinate rcLocalHoriz = this.ITransformer.Transform(cc, new CoordType(CoordSystem.CoordSystem_Local, CoordComponentType.Horizontal));
            if (rcLocalHoriz == null || !rcLocalHoriz.HasHorizontal)
            {
                throw new OutOfBoundsException("");
            }

            Component horizontalComp = rcLocalHoriz.GetComponent(CoordComponentType.Horizontal);

            toCoordinate = new[] { horizontalComp[0], horizontalComp[1] };
        }

        /// <summary>
        /// Transform geocentric WGS84 coordinates (ECEF) to grid northing, easting and ellipsoid height.
        /// </summary>
        /// <param name="geocentric">Geocentric coordinates (= ECEF) with datum WGS84</param>
        /// <param name="toCoordinate">Grid northing, easting and ellipsoid height</param>
        private void TransformGeocentricToGlobal(double[] geocentric, out double[] toCoordinate)
        {
            toCoordinate = null;
            ResultCoordinate rcFrom = this.ITransformer.GetWGS84LLHFromWGS84XYZ(geocentric);

            var rc = this.ITransformer.Transform(rcFrom,
                new CoordType(CoordSystem.CoordSystem_Xy, CoordComponentType.Ortho3D)); // Transform from geodetic to grid

            if (rc == null || !rc.HasHorizontal || !rc.HasEllipsHeight)
            {
                throw new OutOfBoundsException("");
            }

            Component localHorizCompo = rc.GetComponent(CoordComponentType.Horizontal);       // northing/easting in meters
            toCoordinate = new double[3];
            toCoordinate[0] = localHorizCompo[0];
            toCoordinate[1] = localHorizCompo[1];
            toCoordinate[2] = rc.GetComponent(CoordComponentType.Height)[0];
        }

        /// <summary>
        /// Convert ICoordinate to geocentric coordinates (= middle of Earth)
        /// Note: Only supports grid coordinates with ellipsoid height
        /// </summary>
        /// <param name="cc">The coordinates to be converted.</param>
        /// <param name="toCoordinate">geocentric coordinates</param>
        /// <exception cref="ArgumentException">When cc is not a grid coordinate with horizontal component and ellipsoid height.</exception>
        internal void ToWgs84Xyz(ICoordinate cc, out double[] toCoordinate)
        {
            CoordSystem coordSystem = cc.CoordSystem;
            switch (coordSystem)
            {
                case CoordSystem.CoordSystem_Xy:
                    if (!cc.HasHorizontal || !cc.HasEllipsHeight)
                    {
                        throw new ArgumentException();
                    }

                    toCoordinate = null;
                    ResultCoordinate rcGeceocetric = this.ITransformer.Transform(cc, new CoordType(CoordSystem.CoordSystem_Global, CoordComponentType.Ortho3D));
                    if (rcGeceocetric == null || !rcGeceocetric.Is3D)
                    {
                        throw new OutOfBoundsException("");
                    }

                    toCoordinate = this.ITransformer.GetWGS84XYZFromWGS84LLH(rcGeceocetric);
                    break;
                default:
                    throw new ArgumentException("");
            }
        }

        /// <summary>
        /// Reduce a vector measured in Geocentric Coordinates from atStation to grid components
        /// delta(n, e, h) = Some-Coordinate(n, e, h) - atStation-Coordinate(n, e, h)
        /// </summary>
        /// <param name="atStation">Start point of the baseline vector.</param>
        /// <param name="deltaXYZ">The vector to be reduced.</param>
        /// <param name="deltaNEH">The reduced vector, NaN when the station has no horizontal or height component.</param>
        public void ReduceGPSVector(ICoordinate atStation, double[] deltaXYZ, out double[] deltaNEH)
        {
            deltaNEH = new double[3];
            double[] normalizedXYZ;
            this.ProjectStationDelta(atStation, deltaXYZ, out normalizedXYZ);
            Component loc0 = atStation.GetComponent(CoordComponentType.Horizontal);
            Component height0 = atStation.GetComponent(CoordComponentType.Height);

            if (loc0 != null && height0 != null)
            {
                deltaNEH[0] = normalizedXYZ[0] - loc0[0];
                deltaNEH[1] = normalizedXYZ[1] - loc0[1];
                deltaNEH[2] = normalizedXYZ[2] - height0[0];
                return;
            }

            deltaNEH[0] = double.NaN;
            deltaNEH[1] = double.NaN;
            deltaNEH[2] = double.NaN;
        }

        /// <summary>
        /// Adds a geocentric delta vector to the geocentric position of a coordinate and converts the result to grid coordinates.
        /// </summary>
        /// <param name="wgs84Coordinate">coordinate to transform</param>
        /// <param name="geocentricDeltaVector">The vector to be added.</param>
        /// <param name="wgs84XYZAdjusted">The grid coordinate after transformation.</param>
        internal void ProjectStationDelta(ICoordinate wgs84Coordinate, double[] geocentricDeltaVector, out double[] wgs84XYZAdjusted)
        {
            double[] wgs84XYZRaw;
            if (wgs84Coordinate is SurveyCoordinate coor && coor.HasSourceOverride)
            {
                wgs84XYZRaw = coor.Wgs84Xyz;
            }
            else
            {
                this.ToWgs84Xyz(wgs84Coordinate, out wgs84XYZRaw);
            }
            ShiftAndConvertXyz(wgs84XYZRaw, geocentricDeltaVector, out wgs84XYZAdjusted);
        }

        /// <summary>
        /// Adds a geocentric delta vector to a geocentric coordinate and converts the result to grid coordinates.
        /// </summary>
        /// <param name="wgs84XYZRaw">Coordinate.</param>
        /// <param name="geocentricDeltaVector">Translational component in Geocentric coordinates.</param>
        /// <param name="wgs84XYZRunComp">Coordinate plus translational component as grid northing, easting and ellipsoid height.</param>
        internal void ShiftAndConvertXyz(double[] wgs84XYZRaw, double[] geocentricDeltaVector, out double[] wgs84XYZRunComp)
        {
            double[] neh = geocentricDeltaVector;
            if (wgs84XYZRaw == null)
            {
                throw new ArgumentException();
            }

            wgs84XYZRunComp = new double[3];
            double[] wgs84XYZ = new double[3];
            wgs84XYZ[0] = wgs84XYZRaw[0];
            wgs84XYZ[1] = wgs84XYZRaw[1];
            wgs84XYZ[2] = wgs84XYZRaw[2];

            if (this.datumTransGlobal2Local != null)
            {
                Brimeto.Geodetic.Math.Vector global = this.datumTransGlobal2Local.LocalToGlobal(new Brimeto.Geodetic.Math.Vector(neh));
                neh = global.ToArray;
            }

            wgs84XYZ[0] += neh[0];
            wgs84XYZ[1] += neh[1];
            wgs84XYZ[2] += neh[2];

            this.TransformGeocentricToGlobal(wgs84XYZ, out wgs84XYZRunComp);
        }

        /// <summary>
        /// Simple transformer that maps input positions directly to grid coordinates and uses a constant scale factor.
        /// </summary>
        private class FallbackTransformer : ITransformer
        {
            /// <summary>
            /// The constant line scale factor.
            /// </summary>
            private readonly double scaleFactor;

            /// <summary>
            /// The azimuth format.
            /// </summary>
            private readonly AzimuthFormats azimuthFormat;

            /// <summary>
            /// The grid coordinate axes orientation.
            /// </summary>
            private readonly GridCoordinate gridCoordinate;

            /// <summary>
            /// Initializes a new instance of the <see cref="FallbackTransformer"/> class.
            /// </summary>
            public FallbackTransformer(double scaleFactor, AzimuthFormats azimuthFormat, GridCoordinate gridCoordinate)
            {
                this.scaleFactor = scaleFactor;
                this.azimuthFormat = azimuthFormat;
                this.gridCoordinate = gridCoordinate;
            }

            public event TransformationFailedHandler TransformationFailed;

            public bool IsSouthAzimuth
            {
                get
                {
                    return this.azimuthFormat == AzimuthFormats.SouthAzimuth;
                }
            }

            public bool IsSouthGridAxis
            {
                get
                {
                    return this.gridCoordinate == GridCoordinate.IncreasingSouthEast || this.gridCoordinate == GridCoordinate.IncreasingSouthWest;
                }
            }

            public bool IsWestGridAxis
            {
                get
                {
                    return this.gridCoordinate == GridCoordinate.IncreasingNorthWest || this.gridCoordinate == GridCoordinate.IncreasingSouthWest;
                }
            }

            public bool ConvertAzimuth(double fromAzimuth, AzimuthType fromType, out double toAzimuth, AzimuthType toType, ICoordinate from, ICoordinate to)
            {
                throw new NotSupportedException();
            }

            public double CoordinateAzimuthToGridAzimuth(double azimuth)
            {
                if (this.IsSouthAzimuth)
                {
                    azimuth -= Math.PI;
                }

                if (this.IsSouthGridAxis)
                {
                    azimuth = Math.PI - azimuth;
                }

                if (this.IsWestGridAxis)
                {
                    azimuth = -azimuth;
                }

                return azimuth;
            }

            public void CurvatureRadius(double latitude, double semiMajorAxis, double semiMinorAxis, out double transverseRadius, out double meridionalRadius, out double meanCurvatureRadius)
            {
                throw new NotSupportedException();
            }

            public bool GetAzimuth(ICoordinate from, ICoordinate to, AzimuthType type, out double azimuth)
            {
                throw new NotSupportedException();
            }

            public string GetDesciption(TransformerDescription desc)
            {
                throw new NotSupportedException();
            }

            public double GetLocalEllipsoidHeight(HorizontalComponent LocalHorComp, double WGS84EllipsoidHeight)
            {
                throw new NotSupportedException();
            }

            public double[] GetLocalXYZFromLocalLLH(ICoordinate LocalLLH)
            {
                throw new NotSupportedException();
            }

            public bool GetScaleConvergence(ICoordinate inCoord, out double scaleFactor, out double convergenceAngle)
            {
                throw new NotSupportedException();
            }

            public double GetWGS84EllipsoidHeight(HorizontalComponent WGS84HorComp, double LocalEllipsoidHeight)
            {
                throw new NotSupportedException();
            }

            public ResultCoordinate GetWGS84LLHFromWGS84XYZ(double[] WGS84XYZ)
            {
                throw new NotSupportedException();
            }

            public double[] GetWGS84XYZFromWGS84LLH(ICoordinate WGS84LLH)
            {
                throw new NotSupportedException();
            }

            public double GridAzimuthToCoordinateAzimuth(double azimuth)
            {
                if (this.IsWestGridAxis)
                {
                    azimuth = -azimuth;
                }

                if (this.IsSouthGridAxis)
                {
                    azimuth = Math.PI - azimuth;
                }

                if (this.IsSouthAzimuth)
                {
                    azimuth += Math.PI;
                }

                return azimuth;
            }

            public bool LineScaleFactor(ICoordinate ccFrom, ICoordinate ccTo, out double lineScaleFactor)
            {
                lineScaleFactor = this.scaleFactor;
                return true;
            }

            public void RadiusInDirection(ICoordinate ccStart, ICoordinate ccEnd, out double radius)
            {
                radius = 6370000.0;
            }

            public bool Separation(ICoordinate from, ICoordinate to, out double EllipseDistance, out double GroundDistance, out double VerticalDistance, out double ForwardAzimuth, out double BackAzimuth)
            {
                throw new NotSupportedException();
            }

            public ResultCoordinate Transform(ICoordinate inCoord, CoordType outType)
            {
                return new ResultCoordinate(CoordSystem.CoordSystem_Xy, inCoord.Position.Y, inCoord.Position.X, CoordQuality.Unknown, inCoord.Position.Z, CoordQuality.Unknown, CoordComponentType.HorizontalElevation);
            }

            public ResultCoordinate Transform(ICoordinate inCoord, CoordType outType, ref TransitionDetails info)
            {
                return new ResultCoordinate(CoordSystem.CoordSystem_Xy, inCoord.Position.Y, inCoord.Position.X, CoordQuality.Unknown, inCoord.Position.Z, CoordQuality.Unknown, CoordComponentType.HorizontalElevation);
            }

            public bool tTCorrection(ICoordinate from, ICoordinate to, out double dtTCorrection)
            {
                throw new NotSupportedException();
            }
        }
    }
}
