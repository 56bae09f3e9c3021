/*
 * Keeps a private project holding three surface layers: initial, measured and merged, each backed
 * by a Model3D added to the project's world view. CreateLayers builds all three as one undoable
 * command. GetInitialSurface turns on merging mode, after which MergeSurfaces grid-builds the
 * merged surface from the other two. PrepareForMergingNext makes the merged layer the next initial
 * layer and adds fresh measured and merged layers, so merges can be chained. SaveSurface drops the
 * layers not kept, writes the project to a file and closes it.
 */
using Brimeto.Vce.Interfaces.Support;
using static Brimeto.SCS900.Resources.Strings;
using Brimeto.Vce.Core;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Interfaces.Client;

namespace Brimeto.SCS900.Data.VclData
{
    public class VclMergeSurfaceLayers
    {
        private Project m_project = null;
        /// <summary>
        /// Fetched from the project on every access, so any use after Close has nulled m_project
        /// throws a NullReferenceException.
        /// </summary>
        private WorldView m_worldView { get { return ((WorldView)m_project.GetMemberContainer(MandatoryContainers.WorldView)); } }
        private VclProjectSetup m_vclProjSetup = new VclProjectSetup();
        private VclSurfaceLayer m_InitialSurfaceLayer, m_MeasuredSurfaceLayer, m_MergedSurfaceLayer;
        /// <summary>
        /// CreateLayers sets this false and GetInitialSurface sets it true; it decides whether
        /// MergeSurfaces runs and which layer SaveSurface keeps.
        /// </summary>
        private bool m_isMerging = false;

        public VclMergeSurfaceLayers() 
        {
            // Each instance opens its own server project, which Close releases.
            m_project = Brimeto.Vce.Core.Server.TheServer.TheProjects.Add();
        }

        public bool IsMerging()
        {
            return m_isMerging;
        }

        public void Close()
        {
            if (m_project != null)
            {
                Brimeto.Vce.Core.Server.TheServer.TheProjects.Close(m_project);
            }

            m_project = null;
        }

        /// <summary>
        /// Needs CreateLayers first, or the layer fields are null. In merging mode the merged layer
        /// is kept, otherwise the measured one. If the kept surface has no triangles, it returns
        /// false without saving. The project is closed on every path, so the instance is unusable
        /// afterwards.
        /// </summary>
        public bool SaveSurface(string fileName)
        {
            m_worldView.Remove(m_InitialSurfaceLayer.Surface.SerialNumber);

            if (m_isMerging)
            {
                m_worldView.Remove(m_MeasuredSurfaceLayer.Surface.SerialNumber);

                if (m_MergedSurfaceLayer.Surface.NumberOfTriangles <= 0)
                {
                    Close();
                    return false;
                }
            }
            else
            {
                m_worldView.Remove(m_MergedSurfaceLayer.Surface.SerialNumber);

                if (m_MeasuredSurfaceLayer.Surface.NumberOfTriangles <= 0)
                {
                    Close();
                    return false;
                }
            }

            Projects.SaveAs(m_project, fileName, false);
            Close();
            return true;
        }

        public void PrepareForMergingNext() 
        {
            // The begin and end marks around the transaction group the whole step into one
            // undoable command.
            m_project.TransactionManager.AddBeginMark(CommandGranularity.Command, BrimetoSCStrings.SCS_Multi_surface_Merging);
            
            using (TransactMethodCall tmc = new TransactMethodCall(m_project.TransactionCollector))
            {
                m_worldView.Remove(m_InitialSurfaceLayer.Surface.SerialNumber);
                m_worldView.Remove(m_MeasuredSurfaceLayer.Surface.SerialNumber);

                // The merged layer object itself becomes the initial layer and is renamed. Its
                // model stays in the world view, while the old initial and measured models are
                // removed above.
                m_InitialSurfaceLayer = m_MergedSurfaceLayer;
                m_InitialSurfaceLayer.SetLayerName(BrimetoSCStrings.SCS_Multi_surface_Initial_surface);

                Model3D model3D = m_worldView.Add(typeof(Model3D)) as Model3D;
                m_MeasuredSurfaceLayer = new VclSurfaceLayer(BrimetoSCStrings.SCS_Multi_surface_Measured_surface, model3D, m_project);
                
                model3D = m_worldView.Add(typeof(Model3D)) as Model3D;
                m_MergedSurfaceLayer = new VclSurfaceLayer(BrimetoSCStrings.SCS_Multi_surface_Merged_surface, model3D, m_project);

                tmc.Commit();
            }

            m_project.TransactionManager.AddEndMark(CommandGranularity.Command);
        }        

        public void CreateLayers()
        {
            m_project.TransactionManager.AddBeginMark(CommandGranularity.Command, BrimetoSCStrings.SCS_Multi_surface_Merging);

            using (TransactMethodCall tmc = new TransactMethodCall(m_project.TransactionCollector))
            {
                Model3D model3D = m_worldView.Add(typeof(Model3D)) as Model3D;
                m_InitialSurfaceLayer = new VclSurfaceLayer(BrimetoSCStrings.SCS_Multi_surface_Initial_surface, model3D, m_project);

                model3D = m_worldView.Add(typeof(Model3D)) as Model3D;
                m_MeasuredSurfaceLayer = new VclSurfaceLayer(BrimetoSCStrings.SCS_Multi_surface_Measured_surface, model3D, m_project);

                model3D = m_worldView.Add(typeof(Model3D)) as Model3D;
                m_MergedSurfaceLayer = new VclSurfaceLayer(BrimetoSCStrings.SCS_Multi_surface_Merged_surface, model3D, m_project);                
                
                tmc.Commit();
            }

            m_project.TransactionManager.AddEndMark(CommandGranularity.Command);
            
            // A fresh set of layers counts as not merging until GetInitialSurface is called.
            m_isMerging = false;
        }
        
        public VclSurfaceLayer GetInitialSurface()
        { 
            // Fetching the initial surface is what enables merging. A caller that only fetches the
            // measured surface leaves SaveSurface keeping the measured layer.
            m_isMerging = true;

            return m_InitialSurfaceLayer;
        }

        public VclSurfaceLayer GetMeasuredSurface()
        {
            return m_MeasuredSurfaceLayer;
        }

        public void MergeSurfaces() 
        {
            // Returns without changes unless GetInitialSurface has been called since the last
            // CreateLayers.
            if (!m_isMerging)
            {
                return;
            }

            m_project.TransactionManager.AddBeginMark(CommandGranularity.Command, BrimetoSCStrings.SCS_Multi_surface_Merging);
            
            using (TransactMethodCall transMC = new TransactMethodCall(m_project.TransactionCollector))
            {
                // Reads the initial and measured surfaces and writes the result into the merged
                // layer's surface, inside the committed transaction.
                Model3D.Merge(Model3D.MergeType.GridBuilt, m_InitialSurfaceLayer.Surface, m_MeasuredSurfaceLayer.Surface, 
                              m_MergedSurfaceLayer.Surface, null);
                
                transMC.Commit();
            }

            m_project.TransactionManager.AddEndMark(CommandGranularity.Command);
        }
    }
}
