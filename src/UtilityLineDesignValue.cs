/*
 * Supplies, for one utility line, the design value that an inspection compares against a field
 * measurement, chosen by the criterion's pipe property. ComputePropertyValue reads the name, class
 * and color straight from the line. It takes dimensions and material from the project's
 * site-improvement material collection, cast to the shape class that matches the line type.
 * Invert, flowline and crown elevations come from placing the design location on the line's
 * horizontal polyseg to get a station, then converting the invert elevation there. AdjustElevation
 * reuses that elevation path to move a measurement taken at one pipe location onto the location
 * the design value describes.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Alignment.Linestring;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Geometry.PolySeg;
using Brimeto.Vce.Interfaces.Utility;
using Brimeto.Vce.Interfaces.Construction;
using Brimeto.Vce.Utility;
using static Brimeto.SCS900.Resources.Strings;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Alignment;

/// <summary>
/// Holds the utility line set in the constructor; every property lookup and elevation computation
/// reads from it.
/// </summary>
internal class UtilityLineDesignValue: CriterionBase {
  /// <summary>
  /// Utility line.
  /// </summary>
  protected UtilityLine Line { get; private set; }

  public UtilityLineDesignValue(InspectionCriteria criteria, UtilityLine utilityLine) : base(criteria) {
    Line = utilityLine;
  }

  public override DesignValue? ComputePropertyValue(NLLocation designLoc) {
    SiteImprovementMaterialCollection materials = TakeoffSettings.ProvideSiteImprovementMaterialCollection(Line.CurrentProject);
    // A NaN or zero tolerance counts as no tolerance, so 0.0 becomes null while 0.02 passes
    // through unchanged.
    double? tolerance = double.IsNaN(Criteria.Tolerance) || Criteria.Tolerance == 0.0 ? (double?)null : Criteria.Tolerance;
    switch (Criteria.PipeProperty) {
      case UtilityPipeProperty.Alignment:
        return DesignValue.CreateTextValue(Line.Name);
      case UtilityPipeProperty.Diameter:
        // Only circular lines produce a diameter; rectangular, user-defined and other line types
        // yield no design value.
        if (Line.LineType == UtilityLineType.Circular) {
          // The cast expects Lookup to return the shape class that matches LineType; any other
          // object type throws InvalidCastException.
          return DesignValue.CreateDistanceValue(((CircularPipeSiteI)materials.Lookup(Line.MaterialProperties)).Diameter, tolerance);
        }
        return null;
      case UtilityPipeProperty.Material:
        if (Line.LineType == UtilityLineType.Circular) {
          return DesignValue.CreateTextValue(((CircularPipeSiteI)materials.Lookup(Line.MaterialProperties)).Material);
        }
        if (Line.LineType == UtilityLineType.Rectangular) {
          return DesignValue.CreateTextValue(((RectangularShape)materials.Lookup(Line.MaterialProperties)).Material);
        }
        if (Line.LineType == UtilityLineType.UserDefined) {
          return  DesignValue.CreateTextValue(((UserDefinedUtilityShape)materials.Lookup(Line.MaterialProperties)).Material);
        }
        return null;
      case UtilityPipeProperty.MaterialClass:
        return DesignValue.CreateTextValue(Line.SiteImprovement.Class);
      case UtilityPipeProperty.Color:
        return DesignValue.CreateColorValue(Line.Color);
      case UtilityPipeProperty.Thickness:
        if (Line.LineType == UtilityLineType.Circular) {
          return DesignValue.CreateDistanceValue(((CircularPipeSiteI)materials.Lookup(Line.MaterialProperties)).Thickness, tolerance);
        }
        if (Line.LineType == UtilityLineType.Rectangular) {
          return DesignValue.CreateDistanceValue(((RectangularShape)materials.Lookup(Line.MaterialProperties)).Thickness, tolerance);
        }
        if (Line.LineType == UtilityLineType.UserDefined) {
          return DesignValue.CreateDistanceValue(((UserDefinedUtilityShape)materials.Lookup(Line.MaterialProperties)).Thickness, tolerance);
        }
        return null;
      case UtilityPipeProperty.SlopeRatio:
        // The slope ratio takes the criterion tolerance, converted through ToSlopeTangent, as its
        // tolerance; a null tolerance stays null.
        return DesignValue.CreateGradeValue(DesignValueSubTypes.SlopeRatio,
            Line.Slope, designLoc, ToSlopeTangent(tolerance));
      case UtilityPipeProperty.SlopePercent:
        // Without a usable tolerance no slope-percent value is produced.
        if (!tolerance.HasValue) {
          return null;
        }
        return DesignValue.CreateGradeValue(DesignValueSubTypes.SlopePercent,
            TangentFromZenith(tolerance.Value), designLoc, (double?)null);
      case UtilityPipeProperty.Invert:
        return DesignValue.CreateElevationValue(
            DesignValueSubTypes.Invert,
            ComputeElevation(materials, InspectionMeasuredLocation.Invert, designLoc),
            designLoc, tolerance);
      case UtilityPipeProperty.Flowline:
        return DesignValue.CreateElevationValue(DesignValueSubTypes.Flowline,
            ComputeElevation(materials, InspectionMeasuredLocation.Flowline, designLoc),
            designLoc, tolerance);
      case UtilityPipeProperty.Crown:
        return DesignValue.CreateElevationValue(DesignValueSubTypes.Crown,
            ComputeElevation(materials, InspectionMeasuredLocation.Crown, designLoc),
            designLoc, tolerance);
      case UtilityPipeProperty.Width:
        if (Line.LineType == UtilityLineType.Rectangular) {
          return DesignValue.CreateDistanceValue(((RectangularShape)materials.Lookup(Line.MaterialProperties)).Width, tolerance);
        }
        return null;
      case UtilityPipeProperty.Height:
        if (Line.LineType == UtilityLineType.Rectangular) {
          return DesignValue.CreateDistanceValue(((RectangularShape)materials.Lookup(Line.MaterialProperties)).Height, tolerance);
        }
        if (Line.LineType == UtilityLineType.UserDefined) {
          return DesignValue.CreateDistanceValue(((UserDefinedUtilityShape)materials.Lookup(Line.MaterialProperties)).Height, tolerance);
        }
        return null;
      case UtilityPipeProperty.Depth:
      case UtilityPipeProperty.Cover:
        // Depth and cover return a value that carries a formatted message naming the property
        // instead of a number.
        return DesignValue.CreateUnrecognizedValue(
            string.Format(
              StringTable.VCLError_Inspections_UnrecognizedPipeProperty,
              Criteria.PipeProperty));
      case UtilityPipeProperty.HorizontalPosition:
        // Horizontal position is reported as northing and easting 0.0 with the criterion
        // tolerance.
        return DesignValue.CreateNEValue(0.0, 0.0, designLoc, tolerance);
      default:
        return null;
    }
  }

  /// <summary>
  /// Only the crown, invert and flowline subtypes map to a measured location; any other subtype
  /// throws ArgumentOutOfRangeException.
  /// </summary>
  private InspectionMeasuredLocation GetInspectionMeasuredLocation(DesignValueSubTypes designValueSubType) {
    switch (designValueSubType) {
      case DesignValueSubTypes.Crown:
        return InspectionMeasuredLocation.Crown;
      case DesignValueSubTypes.Invert:
        return InspectionMeasuredLocation.Invert;
      case DesignValueSubTypes.Flowline:
        return InspectionMeasuredLocation.Flowline;
      default:
        throw new ArgumentOutOfRangeException(@"measurementType");
    }
  }

  /// <summary>
  /// Shifts a measured elevation by the vertical offset between the design value's location and the
  /// measured location. A null elevation returns null, and a matching subtype returns the elevation
  /// unchanged.
  /// </summary>
  public override double? AdjustElevation(DesignValue designValue, DesignValueSubTypes measurementType, double? elevation) {
    if (!elevation.HasValue)
      return null;

    if (measurementType == designValue.DesignValueSubType)
      return elevation;

    // Throws for measurement types other than crown, invert or flowline.
    var location = GetInspectionMeasuredLocation(measurementType);
    var materials = TakeoffSettings.ProvideSiteImprovementMaterialCollection(Line.CurrentProject);
    var oldInvert = ComputeElevation(materials, location, designValue.DesignLocation);
    // Example: the design value is a crown at 10.5, the measurement was taken at the invert, and
    // the computed invert at that station is 10.0, so the height is 0.5 and a measured 9.8 becomes
    // 10.3.
    var height = designValue.AsDouble - oldInvert;
    return elevation + height;
  }

  /// <summary>
  /// Finds the station of a design position along the line's horizontal polyseg, with stationing
  /// computed first. It returns NaN when there is no polyseg or the point cannot be found on it.
  /// </summary>
  private double ComputeMeasuredLocationStation(UtilityLine line, Point3D designPos) {
    PolySeg horizPoly = line.ComputePolySeg();
    if (horizPoly != null) {
      horizPoly.ComputeStationing();
      if (horizPoly.FindPointFromPoint(designPos, out _, out var station))
        return station;
    }
    return double.NaN;
  }

  /// <summary>
  /// Compute elevation at specified station.
  /// </summary>
  private double ComputeElevation(SiteImprovementMaterialCollection materials, InspectionMeasuredLocation measurementType, NLLocation designLoc) {
    // Only x and y of the design location are used, so the station depends on plan position alone.
    var designPos = new Point3D(designLoc.x, designLoc.y);

    double designStation = ComputeMeasuredLocationStation(Line, designPos);

    UtilityLine.UtilityLineProperties props = new UtilityLine.UtilityLineProperties(Line);

    // The profile elevation at the station is treated as the invert, and the other measured
    // locations are derived from it.
    double invert = props.Elevation(designStation, EndElevationType.Position);
    if (measurementType == InspectionMeasuredLocation.Invert) {
      return invert;
    }
    // Converting from invert to flowline or crown needs the pipe's shape, so the material is
    // looked up by line type.
    if (Line.LineType == UtilityLineType.Circular) {
      var pipe = (CircularPipeSiteI) materials.Lookup(Line.MaterialProperties);
      return pipe.InvertElevationToElevation(invert, measurementType);
    } else if (Line.LineType == UtilityLineType.Rectangular) {
      var pipe = (RectangularShape) materials.Lookup(Line.MaterialProperties);
      return pipe.InvertElevationToElevation(invert, measurementType);
    } else if (Line.LineType == UtilityLineType.UserDefined) {
      var pipe = (UserDefinedUtilityShape) materials.Lookup(Line.MaterialProperties);
      return pipe.InvertElevationToElevation(invert, measurementType);
    } else {
      // Line types without a matching shape class return the constant -9.99e+27 instead of an
      // elevation.
      return -9.99e+27;
    }
  }

  /// <summary>
  /// Keeps null as null and converts any value with TangentFromZenith.
  /// </summary>
  public static double? ToSlopeTangent(double? grade) {
    if (grade.HasValue) {
      return TangentFromZenith(grade.Value);
    } else {
      return null;
    }
  }

  /// <summary>
  /// Converts the grade to a zenith angle with NLMath, then returns its tangent through Math.Tan,
  /// which works in radians.
  /// </summary>
  public static double TangentFromZenith(double grade) {
    return Math.Tan(NLMath.ZenithFromVerticalAngle(grade));
  }
}
