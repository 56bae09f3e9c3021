#region Using Directives

using System;

using Brimeto.Vce.Coordinates;

#endregion

/// <summary>
/// Survey coordinate whose components are kept in the coordinate registry
/// </summary>
internal class CoordinateComponent : SurveyCoordinate
{
    /// <summary>
    /// Delegate for component change event handler
    /// </summary>
    /// <param name="sender">source of event</param>
    /// <param name="e">Empty arguments</param>
    public delegate void ComponentChangedHandler(CoordinateComponent sender, EventArgs e);

    /// <summary>
    /// Component change event
    /// </summary>
    public event ComponentChangedHandler ComponentChanged;

    private readonly CoordinateRegistry m_dataMapper;

    /// <summary>
    /// Initialises a new instance of the <see cref="CoordinateComponent"/> class.
    /// </summary>
    public CoordinateComponent(uint id, string name, CoordinateSystemDefinition.ITransformer transformer, CoordinateRegistry dataMapper)
        : base(transformer)
    {
        if (transformer == null || id == 0 || dataMapper == null)
        {
            throw new ArgumentException(Brimeto.SCS900.Resources.Strings.InvalidData);
        }
        PointLabel = name;
        PointNumber = id;
        m_dataMapper = dataMapper;
    }

    /// <summary>
    /// Sets the location.
    /// </summary>
    /// <param name="e">The e.</param>
    /// <param name="n">The n.</param>
    /// <param name="hStatus">The horizontal status.</param>
    /// <returns></returns>
    public override bool SetHorizontal(double e, double n, CoordQuality hStatus)
    {
        return SetHorizontal(e, n, hStatus, Component.StdDevDefault);
    }

    /// <summary>
    /// Sets the location.
    /// </summary>
    /// <param name="e">The e.</param>
    /// <param name="n">The n.</param>
    /// <param name="hStatus">The horizontal status.</param>
    /// <param name="hStdDev">The horizontal standard deviation.</param>
    /// <returns></returns>
    public override bool SetHorizontal(double e, double n, CoordQuality hStatus, float hStdDev)
    {
        HorizontalComponent hor = new HorizontalComponent(e, n, hStatus, CoordSystem.Current, EnabledStatus.Enabled);
        if (!m_dataMapper.SetComponent(PointNumber, CoordSystem.Current, hor))
        {
            return false;
        }

        bool negativeStdDev = hStdDev < 0;
        hStdDev = Math.Abs(hStdDev);

        if (hStdDev == float.Epsilon)
        {
            hStdDev = 0;
        }

        if (HasHorizontal)
        {
            if (hStatus == CoordQuality.Parametric)
            {
                if (m_dataMapper.TryGetBestQuality(PointNumber, CoordSystem.PointInProjectSpace, CoordComponentType.Geographic, out CoordQuality oldStatus))
                {
                    return false;
                }
            }

            if (hStatus > HorizontalQuality)
            {
                return false;
            }

            if (hStatus == HorizontalQuality && hStdDev >= HorizontalStdDev && !negativeStdDev)
            {
                return false;
            }

            if (negativeStdDev)
            {
                horizontalStdDev = float.MaxValue;
            }
        }

        return ValidateHorizontalAndNotify(e, n, hStatus, hStdDev);
    }

    /// <summary>
    /// Sets the location without the quality checks.
    /// </summary>
    /// <param name="e">The e.</param>
    /// <param name="n">The n.</param>
    /// <param name="hStatus">The horizontal status.</param>
    /// <returns></returns>
    public bool ValidateHorizontal(double e, double n, CoordQuality hStatus)
    {
        return ValidateHorizontalAndNotify(e, n, hStatus, Component.StdDevDefault);
    }

    /// <summary>
    /// Sets the location without the quality checks and notifies on success.
    /// </summary>
    /// <param name="e">The e.</param>
    /// <param name="n">The n.</param>
    /// <param name="hStatus">The horizontal status.</param>
    /// <param name="hStdDev">The horizontal standard deviation.</param>
    /// <returns></returns>
    public bool ValidateHorizontalAndNotify(double e, double n, CoordQuality hStatus, float hStdDev)
    {
        bool result = base.SetHorizontal(e, n, hStatus, hStdDev);
        if (result)
        {
            RaiseComponentChanged();
        }
        return result;
    }

    /// <summary>
    /// Sets the elevation.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="vStatus">The v status.</param>
    /// <returns></returns>
    public override bool SetElevation(double r, CoordQuality vStatus)
    {
        return SetElevation(r, vStatus, Component.StdDevDefault);
    }

    /// <summary>
    /// Sets the elevation BM.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="vStatus">The v status.</param>
    /// <param name="vStdDev">The v standard dev.</param>
    /// <returns></returns>
    public override bool SetElevation(double r, CoordQuality vStatus, float vStdDev)
    {
        ElevationComponent vert = new ElevationComponent(r, vStatus, CoordSystem.Current, EnabledStatus.Enabled);
        if (!m_dataMapper.SetComponent(PointNumber, CoordSystem.Current, vert))
        {
            return false;
        }

        bool negativeStdDev = vStdDev < 0;
        vStdDev = Math.Abs(vStdDev);

        if (HasElevation)
        {
            if (vStatus == CoordQuality.Parametric)
            {
                if (m_dataMapper.TryGetBestQuality(PointNumber, CoordSystem.PointInProjectSpace, CoordComponentType.Vertical, out CoordQuality oldStatus))
                {
                    return false;
                }
            }

            if (vStatus > ElevationQuality)
            {
                return false;
            }

            if (vStatus == ElevationQuality && vStdDev >= ElevationStdDev && !negativeStdDev)
            {
                return false;
            }

            if (negativeStdDev)
            {
                elevationStdDev = float.MaxValue;
            }
        }

        return ValidateElevationAndNotify(r, vStatus, vStdDev);
    }

    /// <summary>
    /// Sets the elevation when its quality is not worse than the current one.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="vStatus">The v status.</param>
    /// <param name="vStdDev">The v standard dev.</param>
    /// <returns></returns>
    public bool CheckElevation(double r, CoordQuality vStatus, float vStdDev)
    {
        ElevationComponent vert = new ElevationComponent(r, vStatus, CoordSystem.Current, EnabledStatus.Enabled);
        if (!m_dataMapper.SetComponent(PointNumber, CoordSystem.Current, vert))
        {
            return false;
        }

        bool negativeStdDev = vStdDev < 0;
        vStdDev = Math.Abs(vStdDev);

        if (HasElevation)
        {
            if (vStatus > ElevationQuality)
            {
                return false;
            }

            if (vStatus == ElevationQuality && vStdDev > ElevationStdDev && !negativeStdDev)
            {
                return false;
            }

            if (negativeStdDev)
            {
                elevationStdDev = float.MaxValue;
            }
        }

        return ValidateElevationAndNotify(r, vStatus, vStdDev);
    }

    /// <summary>
    /// Sets the elevation without the quality checks.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="vStatus">The v status.</param>
    /// <returns></returns>
    public bool ValidateElevation(double r, CoordQuality vStatus)
    {
        return ValidateElevationAndNotify(r, vStatus, Component.StdDevDefault);
    }

    /// <summary>
    /// Sets the elevation without the quality checks and notifies on success.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="vStatus">The v status.</param>
    /// <param name="vStdDev">The v standard dev.</param>
    /// <returns></returns>
    public bool ValidateElevationAndNotify(double r, CoordQuality vStatus, float vStdDev)
    {
        bool result = base.SetElevation(r, vStatus, vStdDev);
        if (result)
        {
            RaiseComponentChanged();
        }
        return result;
    }

    /// <summary>
    /// Sets the ellipsoidic height.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="ehStatus">The eh status.</param>
    /// <returns></returns>
    public override bool SetEllipsHeight(double r, CoordQuality ehStatus)
    {
        return SetEllipsHeight(r, ehStatus, Component.StdDevDefault);
    }

    /// <summary>
    /// Sets the ellipsoidic height.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="ehStatus">The eh status.</param>
    /// <param name="ehStdDev">The eh standard dev.</param>
    /// <returns></returns>
    public override bool SetEllipsHeight(double r, CoordQuality ehStatus, float ehStdDev)
    {
        EllipsHeightComponent ell = new EllipsHeightComponent(r, ehStatus, CoordSystem.Current, EnabledStatus.Enabled);
        if (!m_dataMapper.SetComponent(PointNumber, CoordSystem.Current, ell))
        {
            return false;
        }

        bool negativeStdDev = ehStdDev < 0;
        ehStdDev = Math.Abs(ehStdDev);

        if (EllipsHeightKnown)
        {
            if (ehStatus > EllipsHeightQuality)
            {
                return false;
            }

            if (ehStatus == EllipsHeightQuality && ehStdDev >= EllipsHeightStdDev && !negativeStdDev)
            {
                return false;
            }

            if (negativeStdDev)
            {
                ellipsHeightStdDev = float.MaxValue;
            }
        }

        return ValidateEllipsHeightAndNotify(r, ehStatus, ehStdDev);
    }

    /// <summary>
    /// Sets the ellipsoidic height without the quality checks.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="ehStatus">The eh status.</param>
    /// <returns></returns>
    public bool ValidateEllipsHeight(double r, CoordQuality ehStatus)
    {
        return ValidateEllipsHeightAndNotify(r, ehStatus, Component.StdDevDefault);
    }

    /// <summary>
    /// Sets the ellipsoidic height without the quality checks and notifies on success.
    /// </summary>
    /// <param name="r">The r.</param>
    /// <param name="ehStatus">The eh status.</param>
    /// <param name="ehStdDev">The eh standard dev.</param>
    /// <returns></returns>
    public bool ValidateEllipsHeightAndNotify(double r, CoordQuality ehStatus, float ehStdDev)
    {
        bool result = base.SetEllipsHeight(r, ehStatus, ehStdDev);
        if (result)
        {
            RaiseComponentChanged();
        }
        return result;
    }

    /// <summary>
    /// Resets the horizontal component.
    /// </summary>
    /// <returns></returns>
    public override bool ResetHorizontal()
    {
        bool result = base.ResetHorizontal();
        if (result)
        {
            RaiseComponentChanged();
        }
        return result;
    }

    /// <summary>
    /// Resets the elevation component.
    /// </summary>
    /// <returns></returns>
    public override bool ResetElevation()
    {
        bool result = base.ResetElevation();
        if (result)
        {
            RaiseComponentChanged();
        }
        return result;
    }

    /// <summary>
    /// Resets the ellipsoidic height component.
    /// </summary>
    /// <returns></returns>
    public override bool ResetEllipsHeight()
    {
        bool result = base.ResetEllipsHeight();
        if (result)
        {
            RaiseComponentChanged();
        }
        return result;
    }

    /// <summary>
    /// Takes over the better components of the source coordinate.
    /// </summary>
    /// <param name="srcData">The source data.</param>
    /// <returns>The components that were taken over.</returns>
    public override CoordComponentType ComputeComponentTypes(SurveyCoordinate srcData)
    {
        CoordComponentType retVal = 0;
        if (srcData == null)
        {
            return retVal;
        }
        if (srcData.HasHorizontal)
        {
            bool qualityMismatch = HorizontalQuality > srcData.HorizontalQuality
                || (HorizontalQuality == srcData.HorizontalQuality && HorizontalStdDev > srcData.HorizontalStdDev);
            if (IsHorizontalKnown == false || qualityMismatch)
            {
                if (SetHorizontal(srcData.Easting4, srcData.Northing4, srcData.HorizontalQuality, srcData.HorizontalStdDev))
                {
                    retVal |= CoordComponentType.Geographic;
                }
            }
        }
        if (srcData.HasElevation && srcData.ElevationEnabled == false)
        {
            bool qualityMismatch = ElevationQuality > srcData.ElevationQuality
                || (ElevationQuality == srcData.ElevationQuality && ElevationStdDev > srcData.ElevationStdDev);
            if (HasElevation == false || ElevationEnabled || qualityMismatch)
            {
                if (SetElevation(srcData.Elevation, srcData.ElevationQuality, srcData.ElevationStdDev))
                {
                    retVal |= CoordComponentType.Vertical;
                }
            }
        }
        if (srcData.EllipsHeightKnown && srcData.EllipsHeightEnabled == false)
        {
            bool qualityMismatch = EllipsHeightQuality > srcData.EllipsHeightQuality
                || (EllipsHeightQuality == srcData.EllipsHeightQuality && EllipsHeightStdDev > srcData.EllipsHeightStdDev);
            if (EllipsHeightKnown == false || EllipsHeightEnabled || qualityMismatch)
            {
                if (SetEllipsHeight(srcData.EllipsHeight, srcData.EllipsHeightQuality, srcData.EllipsHeightStdDev))
                {
                    retVal |= CoordComponentType.Ellipsoid;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Takes over the elevation of the source coordinate when it is better.
    /// </summary>
    /// <param name="srcData">The source data.</param>
    /// <returns></returns>
    public CoordComponentType GetComponentChanges(SurveyCoordinate srcData)
    {
        CoordComponentType retVal = 0;
        if (srcData == null)
        {
            return retVal;
        }
        if (srcData.HasElevation == false || srcData.ElevationEnabled)
        {
            return retVal;
        }

        bool notBetter = ElevationQuality >= srcData.ElevationQuality;
        if (HasElevation && ElevationEnabled == false && notBetter == false)
        {
            return retVal;
        }

        ElevationComponent vElt = new ElevationComponent(srcData.Elevation, srcData.ElevationQuality, CoordSystem.Current, EnabledStatus.Enabled);
        if (!m_dataMapper.SetComponent(PointNumber, CoordSystem.Current, vElt))
        {
            return retVal;
        }

        if (HasElevation)
        {
            if (srcData.ElevationQuality > ElevationQuality)
            {
                return retVal;
            }
            if (srcData.ElevationQuality == ElevationQuality && srcData.ElevationStdDev > ElevationStdDev)
            {
                return retVal;
            }
        }

        if (ValidateElevationAndNotify(srcData.Elevation, srcData.ElevationQuality, srcData.ElevationStdDev))
        {
            return CoordComponentType.Vertical;
        }
        return retVal;
    }

    private void RaiseComponentChanged()
    {
        if (ComponentChanged != null)
        {
            ComponentChanged.Invoke(this, new EventArgs());
        }
    }
}
