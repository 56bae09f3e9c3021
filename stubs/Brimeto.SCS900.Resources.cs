// Stand-in for the field program's resources (Brimeto.SCS900.Resources). Not the real one:
// only the members that the project's code uses, written from its callers. Every string is its own key.
using Brimeto.Notelib;

namespace Brimeto.SCS900.Resources
{
    public static class Strings
    {
        public const string InvalidData = nameof(InvalidData);

        public static string LocalizedString(string key)
        {
            return key;
        }

        public static class StringTableStrings
        {
            public const string ErrorXisEmptyFile = nameof(ErrorXisEmptyFile);
            public const string ErrorMediaFile0Invalid = nameof(ErrorMediaFile0Invalid);
            public const string Duplicated_points_override = nameof(Duplicated_points_override);
            public const string Duplicated_points_dismiss = nameof(Duplicated_points_dismiss);
            public const string Duplicated_points_merge = nameof(Duplicated_points_merge);
        }

        public static class DCImportStrings
        {
            public const string crd_point_line = nameof(crd_point_line);
        }

        public static class BrimetoSCStrings
        {
            public const string SCS_Multi_surface_Initial_surface = nameof(SCS_Multi_surface_Initial_surface);
            public const string SCS_Multi_surface_Measured_surface = nameof(SCS_Multi_surface_Measured_surface);
            public const string SCS_Multi_surface_Merged_surface = nameof(SCS_Multi_surface_Merged_surface);
            public const string SCS_Multi_surface_Merging = nameof(SCS_Multi_surface_Merging);
        }

        public static class ReportStrings
        {
            public const string DeltaX = nameof(DeltaX);
            public const string DeltaY = nameof(DeltaY);
            public const string DeltaZ = nameof(DeltaZ);
            public const string GNSSVector = nameof(GNSSVector);
            public const string Ground = nameof(Ground);
            public const string ObsErrorMax = nameof(ObsErrorMax);
            public const string ObsErrorMin = nameof(ObsErrorMin);
            public const string ObsPpmMax = nameof(ObsPpmMax);
            public const string ObsPpmMean = nameof(ObsPpmMean);
            public const string ObsPpmMin = nameof(ObsPpmMin);
            public const string SerialNo = nameof(SerialNo);
            public const string Type = nameof(Type);
        }

        public static class LanguageResources
        {
            public const string RDVGroundMemoCannotCalculateGroundXYZComponentsFromLLH = nameof(RDVGroundMemoCannotCalculateGroundXYZComponentsFromLLH);
            public const string RDVGroundMemoCannotFindAValidOriginCoordinate = nameof(RDVGroundMemoCannotFindAValidOriginCoordinate);
            public const string UnableToGenerateGroundXYZComponentsForMeasurement0ThisMakesItImpossibleToComputeDefaultErrorCovariance = nameof(UnableToGenerateGroundXYZComponentsForMeasurement0ThisMakesItImpossibleToComputeDefaultErrorCovariance);
        }

        public static class StringTable
        {
            public const string VCLError_Inspections_UnrecognizedPipeProperty = nameof(VCLError_Inspections_UnrecognizedPipeProperty);
        }
    }

    public static class Ids
    {
        public const string MtaStationsWithoutBacksight = nameof(MtaStationsWithoutBacksight);
        public const string DuplicateBacksightObservations = nameof(DuplicateBacksightObservations);
        public const string ObservationsIsNotAddedToRawDataAsAnotherObservationIsBackSightIsUsed = nameof(ObservationsIsNotAddedToRawDataAsAnotherObservationIsBackSightIsUsed);
        public const string InformationObservationsIsNotAddedToRawDataAsAnotherObservationIsBackSightIsUsed = nameof(InformationObservationsIsNotAddedToRawDataAsAnotherObservationIsBackSightIsUsed);
        public const string InformationStationObservationsApplyingOrientationOf0 = nameof(InformationStationObservationsApplyingOrientationOf0);
        public const string InvalidObservationTypeFoundWhileConvertingBeforeAdding = nameof(InvalidObservationTypeFoundWhileConvertingBeforeAdding);
        public const string ChildOfAMeanTurnedAngleObservationCouldNotFoundToUseWhileAddingUseToTheParent = nameof(ChildOfAMeanTurnedAngleObservationCouldNotFoundToUseWhileAddingUseToTheParent);
        public const string ObservationsDidNotHaveAnyInformationAboutHeightObservedConstantedNeigiboursApplied = nameof(ObservationsDidNotHaveAnyInformationAboutHeightObservedConstantedNeigiboursApplied);
        public const string VtCircleReading0IsNOTAValidValueTheObservationMightBeMISSING = nameof(VtCircleReading0IsNOTAValidValueTheObservationMightBeMISSING);
        public const string WarningHzCircleReading0IsNOTAValidValueTheObservationMightBeMissing = nameof(WarningHzCircleReading0IsNOTAValidValueTheObservationMightBeMissing);
        public const string IllegalObservationElementNullElementException = nameof(IllegalObservationElementNullElementException);
    }

    public static class SCS900Strings
    {
        public static NLSmartString Lbl_UtilityCircularPipe => NLSmartString.FromFixedText(nameof(Lbl_UtilityCircularPipe));

        public static NLSmartString Lbl_UtilityFitting => NLSmartString.FromFixedText(nameof(Lbl_UtilityFitting));

        public static NLSmartString Lbl_UtilityHeadwall => NLSmartString.FromFixedText(nameof(Lbl_UtilityHeadwall));

        public static NLSmartString Lbl_UtilityJunctionBox => NLSmartString.FromFixedText(nameof(Lbl_UtilityJunctionBox));

        public static NLSmartString Lbl_UtilityManhole => NLSmartString.FromFixedText(nameof(Lbl_UtilityManhole));

        public static NLSmartString Lbl_UtilityManholeEccentric => NLSmartString.FromFixedText(nameof(Lbl_UtilityManholeEccentric));

        public static NLSmartString Lbl_UtilityNetworkCable => NLSmartString.FromFixedText(nameof(Lbl_UtilityNetworkCable));

        public static NLSmartString Lbl_UtilityNetworkGravity => NLSmartString.FromFixedText(nameof(Lbl_UtilityNetworkGravity));

        public static NLSmartString Lbl_UtilityNetworkPressurized => NLSmartString.FromFixedText(nameof(Lbl_UtilityNetworkPressurized));

        public static NLSmartString Lbl_UtilityRectangularPipe => NLSmartString.FromFixedText(nameof(Lbl_UtilityRectangularPipe));

        public static NLSmartString Lbl_UtilityUnsupportedType => NLSmartString.FromFixedText(nameof(Lbl_UtilityUnsupportedType));

        public static NLSmartString Lbl_UtilityUserDefinedPipe => NLSmartString.FromFixedText(nameof(Lbl_UtilityUserDefinedPipe));
    }
}
