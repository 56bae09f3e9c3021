/*
 * Holds one surveyed point as a planar position, an elevation and an ellipsoid height, each with a
 * quality class (lower is better) and a standard deviation. The setters accept a value only when
 * its quality beats the stored one, or equals it with a smaller standard deviation. A height that
 * was not set explicitly is derived on read from the position and the other height through the
 * transformer, then cached in the same fields until an input changes. Any change drops the cached
 * LLH coordinate and XYZ array, which are rebuilt lazily, optionally from a separately held source
 * coordinate.
 */
using System;
using System.Collections;

using Brimeto.Geodetic.Math;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Persistence;

///<summary>
/// A coordinate made of a horizontal position, an elevation and an ellipsoid height. A missing
/// height is derived from the other one through the coordinate transformer.
///</summary>
internal class SurveyCoordinate : ICoordinate, ICloneable, IStorableObject
{
	#region Construction

	/// <summary>
	/// Every component starts as NaN with NoQuality and a float.MaxValue standard deviation from
	/// the field initializers; with a null transformer no height is ever derived and LlhCoordinate
	/// stays null.
	/// </summary>
	public SurveyCoordinate(CoordinateSystemDefinition.ITransformer trans)
	{
		_transformer = trans;
		_coordinate = null;
	}

	/// <summary>
	/// Used only by Clone: values, qualities, explicit-height flags, ids and the transformer
	/// reference are copied, but the clone starts without a source coordinate and with empty LLH
	/// and XYZ caches, so it recomputes them on demand.
	/// </summary>
	private SurveyCoordinate(SurveyCoordinate src)
	{
		_estX = src._estX;
		_estY = src._estY;
		_estZ = src._estZ;
		_estW = src._estW;
		_isElevationSet = src._isElevationSet;
		_isEllipsHeightSet = src._isEllipsHeightSet;
		_horzCoordQ = src._horzCoordQ;
		_vertCoordQ = src._vertCoordQ;
		_ellipsHeightCoordQ = src._ellipsHeightCoordQ;
		horizontalStdDev = src.horizontalStdDev;
		elevationStdDev = src.elevationStdDev;
		ellipsHeightStdDev = src.ellipsHeightStdDev;
		_transformer = src._transformer;
		_rawId = src._rawId;
		_rawIdt = src._rawIdt;
		_coordinate = null;
	}

	#endregion

	#region Setting and resetting the components

	public virtual bool SetHorizontal(double easting, double northing, CoordQuality cq)
	{
		return SetHorizontal(easting, northing, cq, Component.StdDevDefault);
	}


	/// <summary>
	/// Returns true only when the new position is stored. With a stored quality of 2 and std dev
	/// 0.02: quality 3 is rejected, quality 1 is accepted at any std dev, quality 2 with std dev
	/// 0.01 is accepted, quality 2 with 0.03 is rejected, and quality 2 with 0.02 is rejected when
	/// both axes compare equal.
	/// </summary>
	public virtual bool SetHorizontal(double easting, double northing, CoordQuality cq, float stdDev)
	{
		// Once an axis holds a value, passing NaN for it throws, so a known position can only be
		// cleared through ResetHorizontal; the both-NaN branch below reaches ResetHorizontal only
		// while both stored axes are still NaN.
		if (!double.IsNaN(_estY) && double.IsNaN(northing)) throw new System.Exception("");
		if (!double.IsNaN(_estX) && double.IsNaN(easting)) throw new System.Exception("");
		if (double.IsNaN(easting) && double.IsNaN(northing))
		{
			return ResetHorizontal();
		}

		// only overwrite quality if the new one is of higher accuracy
		if (cq > _horzCoordQ) return false;
		if (cq == _horzCoordQ)
		{
			// the higher the standard deviation, the less accurate the value, so only
			// overwrite a position if it is not equal and of the same or higher quality
			// (a bit smaller or equal std dev)
			if (stdDev == horizontalStdDev)
			{
				if (DoubleComparer.Equals(_estX, easting, CompareDigits) && DoubleComparer.Equals(_estY, northing, CompareDigits)) return false;
			}
			else if (stdDev > horizontalStdDev) return false;
		}

		// The cached LLH and XYZ values were computed from the old position and must not outlive
		// it.
		ResetLLHCoord();

		// set the coordinates
		_estX = easting;
		_estY = northing;
		_horzCoordQ = cq;
		// A negative standard deviation is clamped to zero.
		horizontalStdDev = Math.Max(0f, stdDev);

		// derived heights depend on the horizontal position
		if (ElevationEnabled) ResetElevation();
		// Heights set explicitly survive a position change; only derived ones are cleared, to be
		// recomputed against the new position on the next read.
		if (EllipsHeightEnabled) ResetEllipsHeight();
		return true;
	}

	public virtual bool SetElevation(double val, CoordQuality cq)
	{
		return SetElevation(val, cq, Component.StdDevDefault);
	}


	/// <summary>
	/// NaN clears the elevation through ResetElevation; otherwise the same quality and std dev rule
	/// as SetHorizontal applies, using DoubleComparer with CompareDigits for the equality test. On
	/// success the elevation becomes explicit and a derived ellipsoid height is cleared so it is
	/// rederived from the new value.
	/// </summary>
	public virtual bool SetElevation(double val, CoordQuality cq, float stdDev)
	{
		if (double.IsNaN(val))
		{
			return ResetElevation();
		}

		// make sure a derived elevation and its quality are up to date
		_ = Elevation;

		// only overwrite quality if the new one is of higher accuracy
		if (cq > _vertCoordQ) return false;
		if (cq == _vertCoordQ)
		{
			// the higher the standard deviation, the less accurate the value, so only
			// overwrite a position, if it is not equal and of same or higher quality
			// (a bit smaller or equal std dev)
			if (stdDev == elevationStdDev)
			{
				if (DoubleComparer.Equals(_estZ, val, CompareDigits)) return false;
			}
			else if (stdDev > elevationStdDev) return false;
		}

		ResetLLHCoord();

		_estZ = val;
		_vertCoordQ = cq;
		elevationStdDev = Math.Max(0f, stdDev);
		// Marking the elevation explicit turns ElevationEnabled off, so the getter never
		// overwrites it and ResetEllipsHeight no longer clears it.
		_isElevationSet = true;

		if (EllipsHeightEnabled) ResetEllipsHeight();
		return true;
	}


	public virtual bool SetEllipsHeight(double val, CoordQuality cq)
	{
		return SetEllipsHeight(val, cq, Component.StdDevDefault);
	}


	/// <summary>
	/// Mirror of SetElevation: on success the ellipsoid height becomes explicit and a derived
	/// elevation is cleared so it is rederived from the new ellipsoid height.
	/// </summary>
	public virtual bool SetEllipsHeight(double val, CoordQuality cq, float stdDev)
	{
		if (double.IsNaN(val))
		{
			return ResetEllipsHeight();
		}

		// make sure a derived ellipsoid height and its quality are up to date
		_ = EllipsHeight;

		// only overwrite quality if the new one is of higher accuracy
		if (cq > _ellipsHeightCoordQ) return false;
		if (cq == _ellipsHeightCoordQ)
		{
			// the higher the standard deviation, the less accurate the value, so only
			// overwrite a position, if it is not equal and of same or higher quality
			// (a bit smaller or equal std dev)
			if (stdDev == ellipsHeightStdDev)
			{
				if (DoubleComparer.Equals(_estW, val, CompareDigits)) return false;
			}
			else if (stdDev > ellipsHeightStdDev) return false;
		}

		ResetLLHCoord();

		_estW = val;
		_ellipsHeightCoordQ = cq;
		ellipsHeightStdDev = Math.Max(0f, stdDev);
		_isEllipsHeightSet = true;

		if (ElevationEnabled) ResetElevation();
		return true;
	}


	/// <summary>
	/// The result reports whether any value or quality was present before the reset. Derived
	/// heights go too, since they depended on the position; explicit heights are kept.
	/// </summary>
	public virtual bool ResetHorizontal()
	{
		bool changed = false;
		if (!double.IsNaN(_estX)) changed = true;
		if (!double.IsNaN(_estY)) changed = true;
		if (_horzCoordQ != NoQuality) changed = true;

		_estX = double.NaN;
		_estY = double.NaN;
		_horzCoordQ = NoQuality;
		// float.MaxValue acts as the worst std dev, so any real value at an equal quality is
		// accepted by the setters.
		horizontalStdDev = float.MaxValue;

		if (ElevationEnabled && ResetElevation()) changed = true;
		if (EllipsHeightEnabled && ResetEllipsHeight()) changed = true;

		if (changed) ResetLLHCoord();

		return changed;
	}


	/// <summary>
	/// Clears the elevation and its explicit flag; a derived ellipsoid height is cleared as well,
	/// and in that case the method reports true even when nothing was stored.
	/// </summary>
	public virtual bool ResetElevation()
	{
		bool changed = false;
		if (!double.IsNaN(_estZ)) changed = true;
		if (_vertCoordQ != NoQuality) changed = true;

		_estZ = double.NaN;
		_vertCoordQ = NoQuality;
		elevationStdDev = float.MaxValue;
		_isElevationSet = false;

		// a derived ellipsoid height depends on the elevation
		if (EllipsHeightEnabled)
		{
			_estW = double.NaN;
			_ellipsHeightCoordQ = NoQuality;
			ellipsHeightStdDev = float.MaxValue;
			changed = true;
		}

		if (changed) ResetLLHCoord();

		return changed;
	}


	/// <summary>
	/// Mirror of ResetElevation: a derived elevation is cleared with the ellipsoid height and the
	/// method then reports true.
	/// </summary>
	public virtual bool ResetEllipsHeight()
	{
		bool changed = false;
		if (!double.IsNaN(_estW)) changed = true;
		if (_ellipsHeightCoordQ != NoQuality) changed = true;

		_estW = double.NaN;
		_ellipsHeightCoordQ = NoQuality;
		ellipsHeightStdDev = float.MaxValue;
		_isEllipsHeightSet = false;

		// a derived elevation depends on the ellipsoid height
		if (ElevationEnabled)
		{
			_estZ = double.NaN;
			_vertCoordQ = NoQuality;
			elevationStdDev = float.MaxValue;
			changed = true;
		}

		if (changed) ResetLLHCoord();

		return changed;
	}


	/// <summary>
	/// Merges another coordinate into this one through the setters, so the quality rule decides
	/// each component, and returns the flags of the accepted ones. Heights are taken only where pos
	/// holds them explicitly. Horizontal goes first because accepting it clears this object's
	/// derived heights before the explicit heights of pos arrive. Example: pos has a better
	/// position and an explicit but worse elevation, so only Horizontal is returned.
	/// </summary>
	public virtual CoordComponentType ComputeComponentTypes(SurveyCoordinate pos)
	{
		CoordComponentType computed = 0;
		if (pos == null) return computed;

		if (pos.HasHorizontal && SetHorizontal(pos.Easting4, pos.Northing4, pos.HorizontalQuality, pos.HorizontalStdDev))
			computed |= CoordComponentType.Horizontal;
		if (pos.HasElevation && !pos.ElevationEnabled && SetElevation(pos.Elevation, pos.ElevationQuality, pos.ElevationStdDev))
			computed |= CoordComponentType.Elevation;
		if (pos.EllipsHeightKnown && !pos.EllipsHeightEnabled && SetEllipsHeight(pos.EllipsHeight, pos.EllipsHeightQuality, pos.EllipsHeightStdDev))
			computed |= CoordComponentType.EllipsHeight;

		if (computed != 0) ResetLLHCoord();

		return computed;
	}


	/// <summary>
	/// Both caches are rebuilt lazily by LlhCoordinate and Wgs84Xyz.
	/// </summary>
	private void ResetLLHCoord()
	{
		_llhCoord = null;
		_llhPositions = null;
	}

	#endregion

	#region Component values and qualities

	public uint PointNumber
	{
		get
		{
			return _rawId;
		}
		set
		{
			_rawId = value;
		}
	}

	public string PointLabel
	{
		get
		{
			return _rawIdt;
		}
		set
		{
			_rawIdt = value;
		}
	}

	public double Easting4 => _estX;

	public double Northing4 => _estY;

	/// <summary>
	/// Returns the stored elevation, or else derives it from the position and ellipsoid height and
	/// caches value, quality and std dev in the elevation fields. The explicit flag is not set, so
	/// the cached value stays derived and is cleared when its inputs change. A failed or
	/// out-of-bounds transformation returns NaN without caching, so the next read tries again.
	/// </summary>
	public double Elevation
	{
		get
		{
			if (!double.IsNaN(_estZ)) return _estZ;
			// An explicit flag without a stored value throws instead of deriving.
			if (_isElevationSet) throw new Exception("");
			if (null == _transformer) return double.NaN;

			// the elevation can only be derived from a known position and ellipsoid height
			if (!IsHorizontalKnown || double.IsNaN(_estW)) return double.NaN;

			// EllipsHeightQuality reads EllipsHeight, which returns the stored _estW here, so
			// building the source coordinate cannot recurse into another derivation.
			var sq = new ResultCoordinate(OwnCoordSystem, _estX, _estY, HorizontalQuality, _estW, EllipsHeightQuality, CoordComponentType.EllipsHeight);
			ResultCoordinate result = null;
			try
			{
				result = _transformer.Transform(sq, new CoordType(OwnCoordSystem, CoordComponentType.Elevation));
			}
			catch (CoordinateSystemDefinition.OutOfBoundsException)
			{
				result = null;
			}
			if (result == null || !result.HasComponent(CoordComponentType.Elevation)) return double.NaN;
			Component comp = result.GetComponent(CoordComponentType.Elevation);

			_estZ = comp[0];
			_vertCoordQ = comp.CoordQuality;
			elevationStdDev = ellipsHeightStdDev;
			return _estZ;
		}
	}


	/// <summary>
	/// Mirror of Elevation, deriving from the position and the stored elevation; the std dev here
	/// comes from the transformed component.
	/// </summary>
	public double EllipsHeight
	{
		get
		{
			if (!double.IsNaN(_estW)) return _estW;
			if (_isEllipsHeightSet) throw new Exception("");
			if (null == _transformer) return double.NaN;

			// the ellipsoid height can only be derived from a known position and elevation
			if (!IsHorizontalKnown || double.IsNaN(_estZ)) return double.NaN;

			// Only the stored elevation field and quality are used, never the Elevation getter, so
			// the two getters never derive through each other.
			var sq = new ResultCoordinate(OwnCoordSystem, _estX, _estY, HorizontalQuality, _estZ, _vertCoordQ, CoordComponentType.Elevation);
			ResultCoordinate result = null;
			try
			{
				result = _transformer.Transform(sq, new CoordType(OwnCoordSystem, CoordComponentType.EllipsHeight));
			}
			catch (CoordinateSystemDefinition.OutOfBoundsException)
			{
				result = null;
			}
			if (result == null || !result.HasComponent(CoordComponentType.EllipsHeight)) return double.NaN;
			Component comp = result.GetComponent(CoordComponentType.EllipsHeight);

			_estW = comp[0];
			_ellipsHeightCoordQ = comp.CoordQuality;
			ellipsHeightStdDev = comp.StdDev[0];
			return _estW;
		}
	}

	/// <summary>
	/// True when the position is known and an elevation is stored or derivable, whatever the
	/// ellipsoid height.
	/// </summary>
	public bool HasElevationOnly => IsHorizontalKnown && HasElevation;

	public bool HasEllipsHeightOnly => IsHorizontalKnown && EllipsHeightKnown;

	public bool IsHorizontalKnown => !double.IsNaN(Northing4) && !double.IsNaN(Easting4);

	/// <summary>
	/// True when the elevation is stored or could be derived; a derivation can still fail out of
	/// bounds, so Elevation may return NaN while this is true.
	/// </summary>
	public bool HasElevation
	{
		get
		{
			if (!double.IsNaN(_estZ)) return true;
			if (IsHorizontalKnown && !double.IsNaN(_estW) && null != _transformer)
			{
				return true;
			}
			return false;
		}
	}

	public bool EllipsHeightKnown
	{
		get
		{
			if (!double.IsNaN(_estW)) return true;
			if (IsHorizontalKnown && !double.IsNaN(_estZ) && null != _transformer)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// True means the elevation is derived or absent, not set explicitly.
	/// </summary>
	public bool ElevationEnabled => !_isElevationSet;

	public bool EllipsHeightEnabled => !_isEllipsHeightSet;

	public CoordQuality HorizontalQuality => _horzCoordQ;

	public float HorizontalStdDev => horizontalStdDev;

	/// <summary>
	/// Reading Elevation first fills in the quality of a derived elevation before it is returned.
	/// </summary>
	public CoordQuality ElevationQuality
	{
		get
		{
			_ = Elevation;
			return _vertCoordQ;
		}
	}

	public float ElevationStdDev => elevationStdDev;

	public CoordQuality EllipsHeightQuality
	{
		get
		{
			_ = EllipsHeight;
			return _ellipsHeightCoordQ;
		}
	}

	public float EllipsHeightStdDev => ellipsHeightStdDev;

	/// <summary>
	/// Lower quality values are better, so a quality at or below PreciseQualityLimit counts as
	/// precise.
	/// </summary>
	public bool IsHorizontalPrecise
	{
		get
		{
			if (!HasHorizontal) return false;
			if (HorizontalQuality <= PreciseQualityLimit) return true;
			return false;
		}
	}

	public bool IsElevationPrecise
	{
		get
		{
			if (!HasElevation) return false;
			if (ElevationQuality <= PreciseQualityLimit) return true;
			return false;
		}
	}

	public bool IsEllipsHeightPrecise
	{
		get
		{
			if (!HasEllipsHeight) return false;
			if (EllipsHeightQuality <= PreciseQualityLimit) return true;
			return false;
		}
	}

	/// <summary>
	/// True unless the position is precise and at least one of the two heights is precise.
	/// </summary>
	public bool IsPoorlyDefined => !(IsHorizontalPrecise && (IsElevationPrecise || IsEllipsHeightPrecise));

	/// <summary>
	/// A failed transformation leaves the cache null, so it is retried on every read.
	/// </summary>
	public ICoordinate LlhCoordinate
	{
		get
		{
			if (_llhCoord == null && null != _transformer)
			{
				try
				{
					_llhCoord = _transformer.Transform(this, CoordType.LLHITRF);
				}
				catch (CoordinateSystemDefinition.OutOfBoundsException)
				{
					_llhCoord = null;
				}
			}
			return _llhCoord;
		}
	}

	/// <summary>
	/// Uses the source coordinate when HasSourceOverride holds, otherwise the LLH coordinate; the
	/// XYZ array is built only when that coordinate has both a position and an ellipsoid height,
	/// and stays null, retried on the next read, otherwise.
	/// </summary>
	public double[] Wgs84Xyz
	{
		get
		{
			if (_llhPositions == null)
			{
				ICoordinate coord = HasSourceOverride ? SourceCoordinate : LlhCoordinate;
				if (null != _transformer && null != coord && coord.HasHorizontal && coord.HasEllipsHeight)
				{
					_llhPositions = _transformer.GetWGS84XYZFromWGS84LLH(coord);
				}
			}
			return _llhPositions;
		}
	}

	/// <summary>
	/// Planar distance in this object's own system, ignoring heights: points 3 apart in northing
	/// and 4 in easting give 5. Both positions must be known, or ArgumentException is thrown; pos
	/// must not be null.
	/// </summary>
	public double DistanceTo(SurveyCoordinate pos)
	{
		if (!IsHorizontalKnown || !pos.IsHorizontalKnown) throw new ArgumentException();
		double d = Northing4 - pos.Northing4;
		double e = Easting4 - pos.Easting4;
		return Math.Sqrt(d * d + e * e);
	}

	/// <summary>
	/// Only explicitly set heights carry values; derived ones are passed as NaN. The quality
	/// arguments are still read through getters that may derive and cache a height whose value is
	/// passed as NaN.
	/// </summary>
	public ResultCoordinate BuildFullCoordinate()
	{
		double y = double.NaN;
		if (HasElevation && !ElevationEnabled)
		{
			y = Elevation;
		}

		double w = double.NaN;
		if (EllipsHeightKnown && !EllipsHeightEnabled)
		{
			w = EllipsHeight;
		}

		return
			CoordinateManager_NoCoordinateTransformation.BuildCoordinate
				(
					new CoordType(OwnCoordSystem, CoordComponentType.Horizontal | CoordComponentType.Elevation | CoordComponentType.EllipsHeight),
					Easting4,
					Northing4,
					HorizontalQuality,
					Component.PlanarStdDev(HorizontalStdDev),
					default(EnabledStatus),
					y,
					ElevationQuality,
					ElevationStdDev,
					default(EnabledStatus),
					w,
					EllipsHeightQuality,
					EllipsHeightStdDev,
					default(EnabledStatus));
	}


	/// <summary>
	/// Unlike BuildFullCoordinate, derived heights are included, and reading them triggers their
	/// derivation.
	/// </summary>
	public ResultCoordinate BuildCoordinate()
	{
		return
			CoordinateManager_NoCoordinateTransformation.BuildCoordinate
				(new CoordType(OwnCoordSystem, CoordComponentType.Horizontal | CoordComponentType.Elevation | CoordComponentType.EllipsHeight), Easting4, Northing4, HorizontalQuality,
					Component.PlanarStdDev(HorizontalStdDev), default(EnabledStatus), Elevation, ElevationQuality, ElevationStdDev,
					default(EnabledStatus), EllipsHeight, EllipsHeightQuality, EllipsHeightStdDev, default(EnabledStatus));
	}


	public object Clone()
	{
		return new SurveyCoordinate(this);
	}

	#endregion

	#region Source coordinate

	/// <summary>
	/// The coordinate must be in SourceCoordSystem and hold a position and an ellipsoid height, or
	/// ArgumentException is thrown. The first one is always kept; a later one replaces it only when
	/// either quality is strictly lower. Example: stored qualities 5 and 7, new 6 and 4, so it
	/// replaces because 4 is below 7.
	/// </summary>
	public bool TrySetSourceCoordinate(ICoordinate pos)
	{
		if (null == pos || pos.CoordSystem != SourceCoordSystem || !pos.HasComponent(CoordComponentType.Horizontal) || !pos.HasComponent(CoordComponentType.EllipsHeight))
		{
			throw new ArgumentException(CoreSR.GpsCoordinateWrongType);
		}

		CoordQuality cq = pos.GetComponent(CoordComponentType.Horizontal).CoordQuality;
		CoordQuality cqq = pos.GetComponent(CoordComponentType.EllipsHeight).CoordQuality;

		// keep the new source coordinate only if one of its components is of higher accuracy
		if (_coordinate == null || cq < SourceHorizontalQuality || cqq < SourceElevationQuality)
		{
			_coordinate = pos;
			return true;
		}
		return false;
	}

	/// <summary>
	/// True when a source coordinate exists and, for the position and the height alike, either this
	/// object has no value or the source quality is strictly better. The height test checks the
	/// elevation field for a value but compares against the stored ellipsoid height quality.
	/// </summary>
	public bool HasSourceOverride
	{
		get
		{
			bool horizontalKnown = !double.IsNaN(_estY) && !double.IsNaN(_estX);
			bool elevationKnown = !double.IsNaN(_estZ);
			bool horizontalBetter = !horizontalKnown || SourceHorizontalQuality < _horzCoordQ;
			bool heightBetter = !elevationKnown || SourceElevationQuality < _ellipsHeightCoordQ;
			return _coordinate != null && horizontalBetter && heightBetter;
		}
	}

	public ICoordinate SourceCoordinate => _coordinate;

	/// <summary>
	/// NoQuality when no source coordinate is held.
	/// </summary>
	public CoordQuality SourceHorizontalQuality
	{
		get
		{
			if (null != _coordinate)
			{
				return _coordinate.GetComponent(CoordComponentType.Horizontal).CoordQuality;
			}
			return NoQuality;
		}
	}


	public CoordQuality SourceElevationQuality
	{
		get
		{
			if (null != _coordinate)
			{
				return _coordinate.GetComponent(CoordComponentType.EllipsHeight).CoordQuality;
			}
			return NoQuality;
		}
	}

	#endregion

	#region ICoordinate

	public CoordSystem CoordSystem => OwnCoordSystem;

	public CoordComponentType[] CoordComponentTypes
	{
		get
		{
			CoordComponentType[] a;
			var temp = new ArrayList();
			int i;
			a = new CoordComponentType[temp.Count];
			for (i = 0; i < temp.Count; i++)
			{
				a[i] = (CoordComponentType) temp[i];
			}
			return a;
		}
	}


	public CoordComponentType CoordComponentTypesCombined => 0;

	/// <summary>
	/// Only the three known component types are accepted; any other type throws.
	/// </summary>
	public bool HasComponent(CoordComponentType cType)
	{
		switch (cType)
		{
			case CoordComponentType.Horizontal:
				return IsHorizontalKnown;
			case CoordComponentType.Elevation:
				return HasElevation;
			case CoordComponentType.EllipsHeight:
				return EllipsHeightKnown;
			default:
				throw new Exception("");
		}
	}


	/// <summary>
	/// Returns null for an unavailable component; the height cases may trigger a derivation, and a
	/// component can carry NaN when that derivation fails.
	/// </summary>
	public Component GetComponent(CoordComponentType cType)
	{
		switch (cType)
		{
			case CoordComponentType.Horizontal:
				if (IsHorizontalKnown)
				{
					return new HorizontalComponent(Easting4, Northing4, HorizontalQuality, OwnCoordSystem, default(EnabledStatus));
				}
				return null;
			case CoordComponentType.Elevation:
				if (HasElevation)
				{
					return new ElevationComponent(Elevation, ElevationQuality, OwnCoordSystem, default(EnabledStatus));
				}
				return null;
			case CoordComponentType.EllipsHeight:
				if (EllipsHeightKnown)
				{
					return new EllipsHeightComponent(EllipsHeight, EllipsHeightQuality, OwnCoordSystem, default(EnabledStatus));
				}
				return null;
			default:
				throw new Exception("");
		}
	}


	/// <summary>
	/// Collects each requested component's values, in request order and each in its own index
	/// order, into one array. An empty request or an undefined type throws ArgumentException; a
	/// type this coordinate lacks throws InvalidOperationException.
	/// </summary>
	public double[] GetPosition(params CoordComponentType[] cTypes)
	{
		int numCTypes = cTypes.GetLength(0);
		if (numCTypes <= 0)
		{
			throw new ArgumentException(CoreSR.ArgumentOutOfRange);
		}

		var temp = new ArrayList();

		foreach (var curCType in cTypes)
		{
			if (!Enum.IsDefined(typeof(CoordComponentType), curCType))
			{
				throw new ArgumentException(CoreSR.coordComponentTypeInvalid);
			}

			if (HasComponent(curCType))
			{
				var c = GetComponent(curCType);
				for (var i = 0; i < c.Dimension; ++i)
					temp.Add(c[i]);
			}
			else
			{
				throw new InvalidOperationException(CoreSR.Coords_ReqestedComponentNotPresentInCoord);
			}
		}

		var ret = new double[temp.Count];
		for (var i = 0; i < temp.Count; ++i)
			ret[i] = (double) temp[i];

		return ret;
	}


	/// <summary>
	/// Built from the raw fields, so an elevation that could be derived but has not yet been read
	/// appears as NaN.
	/// </summary>
	public Point3D Position => new Point3D(_estX, _estY, _estZ);

	public string Name => throw new NotSupportedException();

	public bool Is3D
	{
		get
		{
			if (HasElevationOnly || HasEllipsHeightOnly) return true;
			return false;
		}
	}

	public bool Is2D
	{
		get
		{
			if (IsHorizontalKnown && !HasElevation) return !EllipsHeightKnown;
			return false;
		}
	}


	public bool Is1D
	{
		get
		{
			// Heights can only be derived with a known position, so without one this is true only
			// when a height is stored.
			if (IsHorizontalKnown) return false;
			if (HasElevation || EllipsHeightKnown) return true;
			return false;
		}
	}


	public bool HasHorizontal => IsHorizontalKnown;

	public bool HasVertical
	{
		get
		{
			if (HasElevation || EllipsHeightKnown) 
				return true;
			return false;
		}
	}

	public bool HasEllipsHeight => EllipsHeightKnown;


	public void ReadBody(IPersistentComponentSource source)
	{
		throw new NotSupportedException();
	}

	public void WriteBody(IPersistentComponentSink sink)
	{
		throw new NotSupportedException();
	}

	#endregion

	#region private Attributs

	/// <summary>
	/// NoQuality marks an empty component; the setters accept a new quality only when it is not
	/// greater than the stored one.
	/// </summary>
	private const CoordQuality NoQuality = (CoordQuality)9000;
	private const CoordQuality PreciseQualityLimit = (CoordQuality)3000;
	private const CoordSystem OwnCoordSystem = (CoordSystem)2;
	private const CoordSystem SourceCoordSystem = (CoordSystem)0;
	private const DoubleComparer.SignificantDigits CompareDigits = (DoubleComparer.SignificantDigits)12;

	[NonSerialized]
	private readonly CoordinateSystemDefinition.ITransformer _transformer;
	[NonSerialized]
	private ICoordinate _coordinate;
	/// <summary>
	/// True means the elevation was set explicitly and is never derived or cleared by a change of
	/// the other height.
	/// </summary>
	private bool _isElevationSet;
	private bool _isEllipsHeightSet;
	private uint _rawId;
	private string _rawIdt;
	[NonSerialized]
	private ICoordinate _llhCoord;
	[NonSerialized]
	private double[] _llhPositions;
	private CoordQuality _horzCoordQ = NoQuality;
	private CoordQuality _vertCoordQ = NoQuality;
	private CoordQuality _ellipsHeightCoordQ = NoQuality;
	/// <summary>
	/// float.MaxValue marks a component without a real standard deviation.
	/// </summary>
	protected float horizontalStdDev = float.MaxValue;
	protected float elevationStdDev = float.MaxValue;
	protected float ellipsHeightStdDev = float.MaxValue;
	/// <summary>
	/// NaN marks an absent value; every known test in this class uses double.IsNaN.
	/// </summary>
	private double _estX = double.NaN;
	private double _estY = double.NaN;
	private double _estZ = double.NaN;
	private double _estW = double.NaN;
	#endregion

}
