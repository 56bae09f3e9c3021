internal partial class BacksightReducer {
    private partial class PointAccumulator {
        /// <summary>
        /// Sorts one derivation event into this accumulator. Single-station and trajectory events
        /// get grid variances and are stored as DerivationRecord entries for a later
        /// AccumulateObservations call. Coordinate-derived events only lower the best*Quality
        /// fields. Any other event type, or a single-station event whose ObsData has no grid
        /// variance, sets flagged instead.
        /// </summary>
        public void ClassifyDerivation(Brimeto.Vce.Data.Results.ComputationEngine.PointDerivationEvent derivation, Brimeto.Vce.Interfaces.Core.IConcordanceAccess concordance) {
            Brimeto.Vce.Coordinates.ResultCoordinate result = derivation.ResultCoordinate;
            // An event without a result coordinate adds nothing, neither a record nor a flag.
            if (result == null) {
                return;
            }
            Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedFromSingleStation singleStation = derivation as Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedFromSingleStation;
            Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedFromTrajectory trajectory = derivation as Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedFromTrajectory;
            // Both casts are tried, so an event that matched both types would take the trajectory
            // branch's variance, because that assignment runs second.
            if (singleStation != null || trajectory != null) {
                Brimeto.Vce.Data.RawData.ICalcGridVariance gridVariance = null;
                if (singleStation != null) {
                    // A single-station event gets its variance from its observation data, while a
                    // trajectory event below provides the variance itself.
                    gridVariance = ((Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedFromSingleStation)derivation).ObsData as Brimeto.Vce.Data.RawData.ICalcGridVariance;
                }
                if (trajectory != null) {
                    gridVariance = trajectory;
                }
                if (gridVariance != null) {
                    double horizontal, vertical;
                    Brimeto.Vce.Data.RawData.VarianceType kind;
                    // The concordance is passed through to the variance calculation, which fills
                    // all three out values used below.
                    gridVariance.CalcGridVariance(concordance, out horizontal, out vertical, out kind);
                    // Setting both variances to 1 gives every record the same weight, so the
                    // weighted mean taken later in AccumulateObservations becomes a plain average.
                    if (IsAdjustedMethod) {
                        horizontal = vertical = 1;
                    }
                    // The record is stored whatever the method is, and the kind filters below only
                    // take effect in AccumulateObservations.
                    derivations.Add(new DerivationRecord(derivation, result, horizontal, vertical, kind));
                    // Resultant events set the variance kind for each component bit they carry.
                    // Bit 2 sets elevationVarianceType, bit 4 sets combinedVariance and bit 1 sets
                    // horizontalVariance. When several resultant events carry the same bit, the
                    // last one classified decides the kind.
                    if (IsWeightedMethod) {
                        if (derivation.IsResultant) {
                            if ((((byte)derivation.ComputedComponents)&2) != 0) {
                                elevationVarianceType = kind;
                            }
                        }
                        if (derivation.IsResultant) {
                            if ((((byte)derivation.ComputedComponents)&4) != 0) {
                                combinedVariance = kind;
                            }
                        }
                        if (derivation.IsResultant) {
                            if ((((byte)derivation.ComputedComponents)&1) != 0) {
                                horizontalVariance = kind;
                            }
                        }
                    }
                }
                else {
                    flagged = true;
                }
            }
            else {
                if (derivation is Brimeto.Vce.Data.Results.ComputationEngine.PointDerivedFromCoordinate) {
                    // A component the coordinate lacks gets (CoordQuality)9000. It is only read
                    // when the matching Has* flag is true, so it never changes a best value.
                    Brimeto.Vce.Coordinates.CoordQuality zQuality = result.HasElevation ? ((Brimeto.Vce.Coordinates.Coordinate)result).GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.Z).CoordQuality : (Brimeto.Vce.Coordinates.CoordQuality)9000;
                    Brimeto.Vce.Coordinates.CoordQuality ellipsQuality = result.HasEllipsHeight ? ((Brimeto.Vce.Coordinates.Coordinate)result).GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.ZEllipsoidal).CoordQuality : (Brimeto.Vce.Coordinates.CoordQuality)9000;
                    Brimeto.Vce.Coordinates.CoordQuality xyQuality = result.HasHorizontal ? ((Brimeto.Vce.Coordinates.Coordinate)result).GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.XY).CoordQuality : (Brimeto.Vce.Coordinates.CoordQuality)9000;
                    if (result.HasElevation) {
                        // A numerically lower CoordQuality counts as better here, so each
                        // best*Quality field keeps the minimum seen among coordinate-derived
                        // events.
                        if (zQuality < bestElevationQuality) {
                            bestElevationQuality = zQuality;
                        }
                    }
                    if (result.HasEllipsHeight) {
                        if (ellipsQuality < bestEllipsHeightQuality) {
                            bestEllipsHeightQuality = ellipsQuality;
                        }
                    }
                    if (result.HasHorizontal) {
                        if (xyQuality < bestHorizontalQuality) {
                            bestHorizontalQuality = xyQuality;
                        }
                    }
                }
                else {
                    flagged = true;
                }
            }
        }
        /// <summary>
        /// Must run after every ClassifyDerivation call, because it reads the variance kinds those
        /// calls set. Each stored record can feed up to three separate means: orthometric height,
        /// ellipsoidal height and XY. A record is used only if its kind matches the stored kind for
        /// that component, the coordinate has the component, and the relevant variance is not NaN.
        /// </summary>
        public void AccumulateObservations() {
            using (System.Collections.Generic.List<DerivationRecord>.Enumerator enumerator = derivations.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    DerivationRecord record = enumerator.Current;
                    Brimeto.Vce.Data.RawData.VarianceType kind = record.VarianceKind;
                    // A stored kind equal to (VarianceType)3 turns off the kind match, so any
                    // record with an elevation qualifies.
                    if ((kind == elevationVarianceType || elevationVarianceType == (Brimeto.Vce.Data.RawData.VarianceType)3)
                        && ((Brimeto.Vce.Coordinates.Coordinate)record.ResultCoordinate).HasElevation) {
                        if (!double.IsNaN(record.VerticalVariance)) {
                            Brimeto.Vce.Coordinates.Component elevation = ((Brimeto.Vce.Coordinates.Coordinate)record.ResultCoordinate).GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.Z);
                            // When this record's quality is numerically lower than the current
                            // elevationQuality, ResetHorizontal is called with that quality before
                            // the equality test. Only records whose quality equals
                            // elevationQuality after that call are averaged.
                            if (elevation.CoordQuality < elevationQuality) {
                                ResetHorizontal(elevation.CoordQuality);
                            }
                            if (elevation.CoordQuality == elevationQuality) {
                                // A 1×1 covariance holding the vertical variance is the weight for
                                // this single height value in elevationMean.
                                Brimeto.Geodetic.Math.SymmetricMatrix elevationMatrix = new Brimeto.Geodetic.Math.SymmetricMatrix(1);
                                elevationMatrix[0, 0] = record.VerticalVariance;
                                elevationMean.Add(new double[] { elevation[0] }, elevationMatrix);
                                elevationEvents.Add(record.Event);
                            }
                        }
                    }
                    // The ellipsoidal height is filtered by combinedVariance, which is the kind
                    // taken from bit 4 in ClassifyDerivation, and it uses the same vertical
                    // variance as the orthometric height.
                    if ((kind == combinedVariance || combinedVariance == (Brimeto.Vce.Data.RawData.VarianceType)3)
                        && ((Brimeto.Vce.Coordinates.Coordinate)record.ResultCoordinate).HasEllipsHeight) {
                        if (!double.IsNaN(record.VerticalVariance)) {
                            Brimeto.Vce.Coordinates.Component ellipsHeight = ((Brimeto.Vce.Coordinates.Coordinate)record.ResultCoordinate).GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.ZEllipsoidal);
                            // Same quality gating as the elevation branch, but the reset here goes
                            // through ResetVertical and compares against ellipsHeightQuality.
                            if (ellipsHeight.CoordQuality < ellipsHeightQuality) {
                                ResetVertical(ellipsHeight.CoordQuality);
                            }
                            if (ellipsHeight.CoordQuality == ellipsHeightQuality) {
                                Brimeto.Geodetic.Math.SymmetricMatrix ellipsMatrix = new Brimeto.Geodetic.Math.SymmetricMatrix(1);
                                ellipsMatrix[0, 0] = record.VerticalVariance;
                                ellipsHeightMean.Add(new double[] { ellipsHeight[0] }, ellipsMatrix);
                                ellipsHeightEvents.Add(record.Event);
                            }
                        }
                    }
                    // XY records are filtered by horizontalVariance, the kind taken from bit 1,
                    // and their quality is compared against combinedQuality.
                    if ((kind == horizontalVariance || horizontalVariance == (Brimeto.Vce.Data.RawData.VarianceType)3)
                        && ((Brimeto.Vce.Coordinates.Coordinate)record.ResultCoordinate).HasHorizontal) {
                        if (!double.IsNaN(record.HorizontalVariance)) {
                            Brimeto.Vce.Coordinates.Component position = ((Brimeto.Vce.Coordinates.Coordinate)record.ResultCoordinate).GetComponent(Brimeto.Vce.Coordinates.CoordComponentType.XY);
                            if (position.CoordQuality < combinedQuality) {
                                ResetCombined(position.CoordQuality);
                            }
                            if (position.CoordQuality == combinedQuality) {
                                // The 2×2 covariance is diagonal with the same variance on both
                                // axes. For example, a HorizontalVariance of 0.0004 gives
                                // diag(0.0004, 0.0004) with 0 off the diagonal.
                                Brimeto.Geodetic.Math.SymmetricMatrix positionMatrix = new Brimeto.Geodetic.Math.SymmetricMatrix(2);
                                positionMatrix[0, 1] = 0;
                                positionMatrix[1, 1] = record.HorizontalVariance;
                                positionMatrix[0, 0] = record.HorizontalVariance;
                                combinedMean.Add(new double[] { position[0], position[1] }, positionMatrix);
                                combinedEvents.Add(record.Event);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// These event lists hold exactly the events whose values were averaged into the matching
        /// mean.
        /// </summary>
        public System.Collections.Generic.List<Brimeto.Vce.Data.Results.ComputationEngine.ICompengineEvent> ElevationEvents {
            get {
                return elevationEvents;
            }
        }
        public System.Collections.Generic.List<Brimeto.Vce.Data.Results.ComputationEngine.ICompengineEvent> EllipsHeightEvents {
            get {
                return ellipsHeightEvents;
            }
        }
        /// <summary>
        /// Returns the events collected in the XY branch of AccumulateObservations.
        /// </summary>
        public System.Collections.Generic.List<Brimeto.Vce.Data.Results.ComputationEngine.ICompengineEvent> HorizontalEvents {
            get {
                return combinedEvents;
            }
        }
        /// <summary>
        /// True once any event could not be classified, either because it had no grid variance or
        /// because its type was not recognised.
        /// </summary>
        public bool IsFlagged {
            get {
                return flagged;
            }
        }
        public bool HasElevationObservations {
            get {
                return elevationMean.NumberOfObservations > 0;
            }
        }
        public bool HasEllipsHeightObservations {
            get {
                return ellipsHeightMean.NumberOfObservations > 0;
            }
        }
        public bool HasHorizontalObservations {
            get {
                return combinedMean.NumberOfObservations > 0;
            }
        }
        /// <summary>
        /// True when a coordinate-derived event had a numerically higher quality value than the
        /// averaged records, and more than one record went into the mean.
        /// </summary>
        public bool HasBetterElevation {
            get {
                return bestElevationQuality > elevationQuality && elevationMean.NumberOfObservations > 1;
            }
        }
        public bool HasBetterEllipsHeight {
            get {
                return bestEllipsHeightQuality > ellipsHeightQuality && ellipsHeightMean.NumberOfObservations > 1;
            }
        }
        public bool HasBetterHorizontal {
            get {
                // Like the heights, the horizontal position needs at least two averaged records.
                return bestHorizontalQuality > combinedQuality && combinedMean.NumberOfObservations > 1;
            }
        }
        /// <summary>
        /// Returns NaN when there are no observations or CalculateMean returns false. The
        /// covariance and the passed flag are discarded.
        /// </summary>
        public double ElevationMean {
            get {
                if(!HasElevationObservations) {
                    return double.NaN;
                }
                Brimeto.Geodetic.Math.Vector mean;
                Brimeto.Geodetic.Math.SymmetricMatrix covariance;
                bool passed;
                if (elevationMean.CalculateMean(out mean, out covariance, out passed)) {
                    return mean[0];
                }
                return double.NaN;
            }
        }
        /// <summary>
        /// Built the same way as ElevationMean, but from the ellipsoidal-height accumulator.
        /// </summary>
        public double EllipsHeightMean {
            get {
                if(!HasEllipsHeightObservations) {
                    return double.NaN;
                }
                Brimeto.Geodetic.Math.Vector mean;
                Brimeto.Geodetic.Math.SymmetricMatrix covariance;
                bool passed;
                if (ellipsHeightMean.CalculateMean(out mean, out covariance, out passed)) {
                    return mean[0];
                }
                return double.NaN;
            }
        }
        /// <summary>
        /// Always returns two elements, {x, y}, or two NaNs when there are no observations or no
        /// mean could be computed.
        /// </summary>
        public double[] HorizontalMean {
            get {
                if(!HasHorizontalObservations) {
                    return new double[] { double.NaN, double.NaN };
                }
                Brimeto.Geodetic.Math.Vector mean;
                Brimeto.Geodetic.Math.SymmetricMatrix covariance;
                bool passed;
                if (combinedMean.CalculateMean(out mean, out covariance, out passed)) {
                    return new double[] { mean[0], mean[1] };
                }
                return new double[] { double.NaN, double.NaN };
            }
        }
        /// <summary>
        /// With no observations this returns the same (CoordQuality)9000 used for missing
        /// components, and not the internal elevationQuality field.
        /// </summary>
        public Brimeto.Vce.Coordinates.CoordQuality ElevationQuality {
            get {
                if(!HasElevationObservations) {
                    return (Brimeto.Vce.Coordinates.CoordQuality)9000;
                }
                return elevationQuality;
            }
        }
        public Brimeto.Vce.Coordinates.CoordQuality EllipsHeightQuality {
            get {
                if(!HasEllipsHeightObservations) {
                    return (Brimeto.Vce.Coordinates.CoordQuality)9000;
                }
                return ellipsHeightQuality;
            }
        }
        /// <summary>
        /// Reports combinedQuality, the quality the XY records were gated on, or (CoordQuality)9000
        /// when none were averaged.
        /// </summary>
        public Brimeto.Vce.Coordinates.CoordQuality HorizontalQuality {
            get {
                if(!HasHorizontalObservations) {
                    return (Brimeto.Vce.Coordinates.CoordQuality)9000;
                }
                return combinedQuality;
            }
        }
        /// <summary>
        /// An immutable snapshot of one classified event, taken at ClassifyDerivation time. It
        /// keeps the event, its result coordinate, both variances (possibly forced to 1, possibly
        /// NaN) and the variance kind.
        /// </summary>
        internal class DerivationRecord {
            private Brimeto.Vce.Data.Results.ComputationEngine.PointDerivationEvent derivationEvent;
            private double horizontalVariance;
            private double verticalVariance;
            private Brimeto.Vce.Data.RawData.VarianceType varianceKind;
            private Brimeto.Vce.Coordinates.ResultCoordinate resultCoordinate;
            public DerivationRecord(Brimeto.Vce.Data.Results.ComputationEngine.PointDerivationEvent derivation, Brimeto.Vce.Coordinates.ResultCoordinate result, double horizontal, double vertical, Brimeto.Vce.Data.RawData.VarianceType kind) {
                derivationEvent = derivation;
                verticalVariance = vertical;
                varianceKind = kind;
                horizontalVariance = horizontal;
                resultCoordinate = result;
            }
            public Brimeto.Vce.Data.Results.ComputationEngine.PointDerivationEvent Event {
                get {
                    return derivationEvent;
                }
            }
            public Brimeto.Vce.Coordinates.ResultCoordinate ResultCoordinate {
                get {
                    return resultCoordinate;
                }
            }
            public double HorizontalVariance {
                get {
                    return horizontalVariance;
                }
            }
            public double VerticalVariance {
                get {
                    return verticalVariance;
                }
            }
            public Brimeto.Vce.Data.RawData.VarianceType VarianceKind {
                get {
                    return varianceKind;
                }
            }
        }
    }
    /// <summary>
    /// Decides which raw observations may still be used. It rejects deleted observations and those
    /// whose serial number is already in SerialNumbers.
    /// </summary>
    private sealed class SerialCollector {
        /// <summary>
        /// This field has no initialiser, so it must be assigned before IsUsable is called,
        /// otherwise the Contains call throws NullReferenceException.
        /// </summary>
        public System.Collections.Generic.List<uint> SerialNumbers;
        public bool IsUsable(Brimeto.Vce.Data.RawData.RDTSObservation observation) {
            // The status check comes first, so a deleted observation is rejected without the list
            // being searched.
            return observation.Status != Brimeto.Vce.Data.RawData.RawDataStatus.Deleted && !SerialNumbers.Contains(observation.SerialNumber);
        }
    }
}
