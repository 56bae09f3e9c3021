using System.Collections.Generic;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Interfaces.Client;


namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// SCS implementation of volumet project
    /// This class does the vclcalls required to calculate volume
    /// </summary>
    public class VCLVolumeProject : VCLProject, IVCLVolumeProject
    {
        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="project"></param>
        public VCLVolumeProject(Project project) : base(project)
        {
        }

        /// <summary>
        /// Generates the surface and compute surface area.
        /// </summary>
        /// <param name="surfacePoints"></param>
        /// <param name="surfaceName"></param>
        /// <param name="dSurfaceArea"></param>
        public bool GenerateSurfaceAndComputeSurfaceArea(List<IGCPoint> surfacePoints, string surfaceName, out double dSurfaceArea)
        {
            dSurfaceArea = -9.99e+27;
            m_surface = CreateSurface(surfacePoints);
            if (surfaceName != null)
            {
                if (m_surface != null)
                {
                    m_surface.Name = surfaceName;
                }
            }
            if (m_surface == null)
            {
                return false;
            }
            double[] contours = new double[0];
            Gem.Statistics surfaceStatsOut = m_surface.GetStatistics(null, contours);
            dSurfaceArea = surfaceStatsOut.AreaSurface;
            return true;
        }

        /// <summary>
        /// Computes the volume between two surfaces.
        /// Creates the surface.
        /// Performs the volume calculations.
        /// </summary>
        /// <param name="surfacePoints"></param>
        /// <param name="dScaleFactor"></param>
        /// <param name="dTotalVolume"></param>
        /// <param name="dVolumeCut"></param>
        /// <param name="dVolumeFill"></param>
        public bool GenerateSurfaceAndComputeVolumeAsStockpile(List<IGCPoint> surfacePoints,
            double dScaleFactor, out double dTotalVolume, out double dVolumeCut, out double dVolumeFill)
        {
            
            dTotalVolume = -9.99e+27;
            dVolumeCut = -9.99e+27;
            dVolumeFill = -9.99e+27;

            if ((m_surface != null) || (m_isopach != null))
            {
                return false;
            }
            m_surface = CreateSurface(surfacePoints);
            if (m_surface == null)
            {
                return false;
            }

            WorldView defaultWorldView = Project.GetMemberContainer(MandatoryContainers.DefaultWorldView) as WorldView;
            if (defaultWorldView != null)
            {
                m_isopach = (Model3D)defaultWorldView.Add(typeof(Model3D));
            }

            m_isopach.Name = "";

            DtmVolumes.Settings settings = new DtmVolumes.Settings();
            settings.method = DtmVolumes.Method.AgainstFlatModel;
            settings.summary = DtmVolumes.Summary.Total;
            settings.boundary = null;//SOFT-890 : null avoids copying the boundary.
            settings.zIndex = 0;
            settings.zIncrement = 0;
            DtmVolumes.Results volumeResults;
            Model3D.ComputeVolumes(settings, null, m_surface, m_isopach, out volumeResults);

            dVolumeFill  = volumeResults.volumesCut[0];
            dVolumeCut  = volumeResults.volumesFill[0];
            if (dVolumeFill > dVolumeCut)
            {
                dTotalVolume = dVolumeFill - dVolumeCut;
            }
            else
            {
                dTotalVolume = dVolumeCut - dVolumeFill;
            }

            if (dScaleFactor != 0)
            {
                double dScaleMultiplier = 1 +dScaleFactor;
                dVolumeCut *= dScaleMultiplier;
                dVolumeFill *= dScaleMultiplier;
                dTotalVolume *= dScaleMultiplier;
            }
            

            return true;
        }


        /// <summary>
        /// Computes the volume between surface and an elevation.
        /// Creates the surface.
        /// Performs the volume calculations.
        /// Port from GenerateSurfaceAndComputeVolumeAsStockpile
        /// Soft-2620
        /// </summary>
        /// <param name="dElevation"></param>
        /// <param name="surfacePoints">List of points to triangulate into surface</param>
        /// <param name="dScaleFactor">Fluff factor. 0 if none</param>
        /// <param name="dTotalVolume">Net difference between Cut and Fill volumes</param>
        /// <param name="dVolumeCut">Volume of material cut above reference surface</param>
        /// <param name="dVolumeFill">Volume of material filled above reference surface</param>
        /// <returns></returns> 
        public bool GenerateSurfaceAndComputeVolumeAgainstElev(double dElevation,
            List<IGCPoint> surfacePoints, double dScaleFactor, out double dTotalVolume, out double dVolumeCut, out double dVolumeFill)
        {

            dTotalVolume = -9.99e+27;
            dVolumeCut = -9.99e+27;
            dVolumeFill = -9.99e+27;

            if ((m_surface != null) || (m_isopach != null))
            {
                return false;
            }
            m_surface = CreateSurface(surfacePoints);
            if (m_surface == null)
            {
                return false;
            }

            WorldView defaultWorldView = Project.GetMemberContainer(MandatoryContainers.DefaultWorldView) as WorldView;
            if (defaultWorldView != null)
            {
                m_isopach = (Model3D)defaultWorldView.Add(typeof(Model3D));
            }

            m_isopach.Name = "";
            DtmVolumes.Settings settings = new DtmVolumes.Settings();
            settings.method = DtmVolumes.Method.AgainstElevation;
            settings.zDatum = dElevation;   //<-- SOFT-2620
            settings.summary = DtmVolumes.Summary.Total;
            settings.boundary = null;       //<-- SOFT-2620 SOFT-890 : null avoids copying the boundary.
            settings.zIndex = 0;            //<-- SOFT-2620
            settings.zIncrement = 0;        //<-- SOFT-2620
            DtmVolumes.Results volumeResults;
            Model3D.ComputeVolumes(settings, null, m_surface, m_isopach, out volumeResults);

            dVolumeFill = volumeResults.volumesCut[0];
            dVolumeCut = volumeResults.volumesFill[0];
            if (dVolumeFill > dVolumeCut)
            {
                dTotalVolume = dVolumeFill - dVolumeCut;
            }
            else
            {
                dTotalVolume = dVolumeCut - dVolumeFill;
            }

            if (dScaleFactor != 0)
            {
                double dScaleMultiplier = 1 + dScaleFactor;
                dVolumeCut *= dScaleMultiplier;
                dVolumeFill *= dScaleMultiplier;
                dTotalVolume *= dScaleMultiplier;
            }

            return true;
        }
    }
}
