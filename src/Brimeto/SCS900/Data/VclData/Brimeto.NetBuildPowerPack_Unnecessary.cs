using System;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace Brimeto.SCS900.Data.VclData
{
    public enum TraverseAdjustmentFailureCodes
    {
        None,
        NoEndPositions,
        NoHorizontalStationPosition,
        NoStationOrientation,
        NoBacksightObservation,
        NoHorizontalClosure,
        NoHorizontalMisclosure,
        NoVerticalMisclosure,
        NoMeasurementsToNextPoint,
        CannotFindForesightAzimuth,
        ReductionToEllipsoidFailed,
        ReductionConvergenceError,
        NoBacksightAzimuth,
        UnexpectedErrorPreviousStation,
        UnexpectedErrorComputedPosition,
        UnexpectedAngleMisclosure,
        UnexpectedErrorLengthFailure,
        UnexpectedErrorAdjustmentRange,
        StationsDisabled,
        NoStationPosition,
        NoStationAzimuth,
    }
}
#pragma warning restore 108, 114
namespace Brimeto.Vce.Data.DC
{
    [Flags]
    public enum ImportType
    {
        Points = 0x01,
        RTKVectors = 0x02,
        TerrObservations = 0x04,
    }


    [Flags]
    public enum OutputCoordinateTypes
    {
        GridNEE = 0x01,
        WGS84LLH = 0x02,
    }


    public enum FileVersion
    {
        SDRxxx = 0,
        SCVer1 = 1, SCVer2 = 2, SCVer3 = 3, SCVer4 = 4, SCVer5 = 5,
        SCVer6 = 6,
        SCVer650 = 7,
        SCVer7 = 8,
        SCVer750 = 9,
        SCVer770 = 10,
        SCVer10 = 11,
        SCVer1070 = 12,
        SCVer11 = 13,
        SCVerLatest = SCVer11,
        VCS900_v10_00 = SCVer10,
        VCS900_v15_07_05 = SCVerLatest,
    }
}

namespace Brimeto.Vce.Data.DC.Records
{
    public enum ObservationType
    {
        Face1,
        Face2,
        MatchedPair,
        MTA,
        BackSight = MatchedPair,
    }
}
namespace Brimeto.Vce.Data.DC.Records
{
	public interface ICurrentRecord
	{
	}
}
namespace Brimeto.Vce.Data.DC.Records
{
	public interface IFeatureCodeProviderRecord
	{
		string FeatureCode
		{
			get; set;
		}
	}
}
namespace Brimeto.Vce.Data.DC.Records
{
	public interface IDCAttribute
	{
		string AttributeName
		{
			get;
		}
		object AttributeValue
		{
			get;
		}
		Brimeto.Vce.Interfaces.FeatureDefinitions.AttributeTypes AttributeType
		{
			get;
		}
	}
}
namespace Brimeto.Vce.Data.DC
{
    /// <summary>
    /// Defined modularized interface for importer managers
    /// </summary>
    public interface IImporterManager
    {
        /// <summary>
        /// Returns all installed importers
        /// </summary>
        /// <param name="prj">Project used as reference source for any dependencies within the importer components</param>
        /// <returns>Array containing all installed importers(s)</returns>
        Brimeto.Vce.Data.Interfaces.IImporter[] Importers(Brimeto.Vce.Core.Components.Project prj);

        /// <summary>
        /// Returns the importer that should be used to import the specified file
        /// </summary>
        /// <param name="project">Project to use as reference source for any dependencies within the importer components</param>
        /// <param name="fileName">The file to find the importer for</param>
        /// <returns>The importer that should processes the requested file</returns>
        Brimeto.Vce.Data.Interfaces.IImporter SelectImporter(Brimeto.Vce.Core.Components.Project project, string fileName);

        /// <summary>
        /// Sets the Import info's properties containing the selected importer.
        /// </summary>
        /// <param name="project">Project to use as reference source for any dependencies within the importer components</param>
        /// <param name="info">The importInfo we are trying to select the importer for, if the importer is already selected, the user may want to select a better one. </param>
        void SelectImporter(Brimeto.Vce.Core.Components.Project project, ref ImportInfo info);
    }
}
