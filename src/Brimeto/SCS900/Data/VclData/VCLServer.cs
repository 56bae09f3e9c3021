using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Brimeto.SCS900.Data.VclData
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    using Brimeto.Geodetic.Optical;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.Vce.Core;
    using Brimeto.Vce.Core.Components;
    using Brimeto.Vce.Data.DC;
    using Brimeto.Vce.Data.RawData;
    using Brimeto.Vce.Geometry.PolySeg;
    using Brimeto.Vce.Geometry.PolySeg.Node;

    /// <summary>
    /// Concrete implementation of <c>IVCLServer</c>
    /// </summary>
    /// <LastReviewDate>
    /// Never
    /// </LastReviewDate>
    public class VCLServer : IVCLServer
    {
        public bool NotInitialized
        {
            get
            {
                bool retVal = Server.TheServer.NotInitialized;
                return retVal;
            }
        }

        /// <summary>
        /// Registers SnapIns from a particular assembly
        /// </summary>       
        /// <param name="assemblyDisplayName">assembly display name (e.g. Brimeto.Geodetic.UnitTests.Core, Version=1.1.2740.26717, Culture=neutral, PublicKeyToken=null)</param>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1000-1
        /// </TestCaseID>
        public void RegisterSnapInFromAssembly(string assemblyDisplayName)
        {
            Server.TheServer.RegisterSnapInFromAssembly(assemblyDisplayName);
        }

        /// <summary>
        /// Initializes the Vircom component
        /// </summary>
        /// <returns>True if successful</returns>
        /// <LastReviewDate>
        /// 04/03/208
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1010-1
        /// </TestCaseID>
        public bool Initialize(IApplicationLogger logger)
        {
            ApplicationLoggerHolder.Logger = logger;

            try
            {
                Server server = Server.TheServer;
                server.Initialize();
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Geometry, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Units, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Interfaces, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.Results, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.COGO, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.Construction, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.RawData, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.SCS, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.Scanning, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Core, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Gem, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Alignment, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");
                server.RegisterSnapInFromAssembly("Brimeto.Vce.Data.GNSSData, Version=11.0.1054.9412, Culture=neutral, PublicKeyToken=7cbd6e28f876125c");

                if (!AddTriangulationPrism())
                {
                    return false;
                }

                return RegisterComponentFactories();
            }
            catch (Exception ex)
            {
                ApplicationLoggerHolder.Logger.Log(LoggingLevels.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Create an instance of a class by looking up the constructor that matches the argument types.
        /// </summary>
        /// <param name="type">Class to create.</param>
        /// <param name="flags">Flags controling binding.</param>
        /// <param name="paramsIn">Constructor arguments.</param>
        /// <returns>The created class with the constructor parameters.</returns>
        private static object CreateInstance(Type type, BindingFlags flags, params object[] paramsIn)
        {
            Type[] paramTypes = new Type[paramsIn.Length];
            for (int i = 0; i < paramsIn.Length; i++)
            {
                paramTypes[i] = paramsIn[i] != null ? paramsIn[i].GetType() : null;
            }

            ConstructorInfo constructor = type.GetConstructor(flags, null, paramTypes, null);

            if (constructor == null)
            {
                throw new MissingMethodException();
            }

            return constructor.Invoke(paramsIn);
        }

        /// <summary>
        /// Registers all the component factories and their types.
        /// </summary>
        /// <returns>True if successful</returns>
        private bool RegisterComponentFactories()
        {
            Hashtable systemComponentFactories = null;

            Type type = typeof(ComponentFactory);
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;

            FieldInfo[] fields = type.GetFields(flags);
            if (fields == null)
            {
                return false;
            }

            foreach (FieldInfo field in fields)
            {
                object value = field.GetValue(null);
                if (value is Hashtable)
                {
                    systemComponentFactories = (Hashtable)value;
                    break;
                }
            }

            if (systemComponentFactories == null)
            {
                return false;
            }

            Guid guid = typeof(RDTSObservation).GetGUID();

            systemComponentFactories.Remove(guid);
            ComponentFactory.AddFactory(guid, typeof(TargetHeightObservation));

            guid = typeof(RDTotalStation).GetGUID();

            systemComponentFactories.Remove(guid);
            ComponentFactory.AddFactory(guid, typeof(InstrumentHeightStation));

            return true;
        }

        /// <summary>
        /// Adds the triangulation prism reduction to the system prism library.
        /// </summary>
        /// <returns>True if successful</returns>
        /// <remarks>
        /// The task of adding an additional prism reduction to the library is far more complex than
        /// it should be because of the way the classes are arranged.
        /// </remarks>
        private bool AddTriangulationPrism()
        {
            Library library = Library.Manager;
            Dictionary<int, Prism> prismLibrary = null;

            Type type = library.GetType();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;

            FieldInfo[] fields = type.GetFields(flags);
            if (fields == null)
            {
                return false;
            }

            foreach (FieldInfo fieldInfo in fields)
            {
                object value = fieldInfo.GetValue(library);
                if (value is Dictionary<int, Prism>)
                {
                    prismLibrary = (Dictionary<int, Prism>)value;
                    break;
                }
            }

            if (prismLibrary == null)
            {
                return false;
            }

            Prism prism = (Prism)CreateInstance(
                typeof(Prism),
                BindingFlags.NonPublic | BindingFlags.Instance,
                new object[]
                {
                    0.0,
                    "SCS Triangulation",
                });

            if (prism == null)
            {
                return false;
            }

            FieldInfo triangulationFlagField = prism.GetType().GetField("myIsTriangulationPrism", BindingFlags.NonPublic | BindingFlags.Instance);
            if (triangulationFlagField == null)
            {
                return false;
            }

            triangulationFlagField.SetValue(prism, true);
            prismLibrary.Add(7, prism);

            return true;
        }
        
        /// <summary>
        /// Disposes the SCE server
        /// </summary>
        /// <LastReviewDate>
        /// Never
        /// </LastReviewDate>
        public void Dispose()
        {
            Server.TheServer.Dispose();
        }
        
        /// <summary>
        /// Creates an empty Polyseg that can be populated with segments and added to the current Pln file
        /// </summary>
        /// <returns>Instance of the VCLPolyseg</returns>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1060-1
        /// </TestCaseID>
        public IVCLPolyseg CreatePolySeg()
        {
            return new VCLPolySeg(new PolySeg());
        }

        /// <summary>
        /// Creates a Node which is the start of a Polyseg
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <returns> Instance of VCLNode</returns>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1070-1
        /// </TestCaseID>
        public IVCLNode CreateNode(double x, double y)
        {
            return new VCLNode(new Node.Point(new Brimeto.Vce.Geometry.Point3D(x, y)));
        }       

        /// <summary>
        /// Closes all open projects
        /// </summary>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1090-1
        /// </TestCaseID>
        public void CloseAll()
        {
            ApplicationLoggerHolder.Logger.Log(LoggingLevels.Information, XorCharTransform.Transform("", 58255));
            Server.TheServer.TheProjects.CloseAll();
        }
        
        /// <summary>
        /// Closes an open projects
        /// </summary>
        /// <param name="project">Project to be closed</param>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1090-1
        /// </TestCaseID>
        public void Close(IVCLProject project)
        {
            VCLProject vclProject = project as VCLProject;
            ApplicationLoggerHolder.Logger.Log(LoggingLevels.Information, XorCharTransform.Transform("", 59949) + vclProject.Project.FileName);
            Server.TheServer.TheProjects.Close(vclProject.Project);
        }

        /// <summary>
        /// Save Current PCA4 Project to File as
        /// </summary>
        /// <param name="project">Current Project</param>
        /// <param name="fileName">Fily Name (e.g Highway.pnt, Survey.pnt</param>
        /// <remarks>
        /// SaveAs() a .CAD uses SaveCad(), not SaveAs();
        /// </remarks>
        /// <LastReviewDate>
        /// 06/20/2008
        /// </LastReviewDate>
        public void SaveAs(IVCLProject project, string fileName, bool exclusiveAccess)
        {
            VCLProject vclProject = project as VCLProject;
            Projects.SaveAs(vclProject.Project, fileName, exclusiveAccess);
        }
        
        /// <summary>
        /// Opens an existing project
        /// </summary>
        /// <param name="fileName">PointFile of project to be opened</param>
        /// <param name="exclusiveAccess">flag to set when opening the file</param>
        /// <returns>Opened Project</returns>
        ///   
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1110-1
        /// </TestCaseID>
        public IVCLProject Open(string fileName, bool exclusiveAccess)
        {
            IVCLProject vclProject = null;

            try
            {
                double lengthInKB = 0.0d;
                FileInfo fileInfo = new FileInfo(fileName);
                long? length = (long?)fileInfo.Length;

                if (length.HasValue)
                {
                    lengthInKB = length.Value / 1024.0d;
                }
                ApplicationLoggerHolder.Logger.Log(LoggingLevels.Information, "Opening the include.cs project: " + fileName + " | Project Size = " + lengthInKB.ToString("N1") + " KB.");

                NameValueCollection appSettings = ConfigurationManager.AppSettings;
                
                appSettings[XorCharTransform.Transform("", 60585)] = "10";
                Project project = Server.TheServer.TheProjects.Open(fileName, exclusiveAccess);
                vclProject = new VCLProject(project);
            }
            catch (UnknownComponentTypesException e)
            {
                string components = string.Empty;
                foreach (string component in e.MissingComponents)
                {
                    components = components + "Component '" + component + "' is not registered\n";
                }
                ApplicationLoggerHolder.Logger.Log(LoggingLevels.Error, components);
            }
            catch (Exception e)
            {
                ApplicationLoggerHolder.Logger.Log(LoggingLevels.Error, e.Message);
            }
            return vclProject;
        }

        /// <summary>
        /// Adds a new Volume Project to the collection of opened projects
        /// </summary>
        /// <returns>Renamed version of Project IVCLProject</returns>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1120-1
        /// </TestCaseID>
        public IVCLVolumeProject AddVolumeProject()
        {
            Project vircomProject = Server.TheServer.TheProjects.Add();
            IVCLVolumeProject vclVolumeProj = new VCLVolumeProject(vircomProject);
            return vclVolumeProj;
        }

        /// <summary>
        /// Adds a new Traverse Project to the collection of opened projects
        /// </summary>
        /// <returns>Renamed version of Project IVCLProject</returns>
        /// <LastReviewDate>
        /// 11/08/2007
        /// </LastReviewDate>
        /// <TestCaseID>
        /// VCL-SERVER-1130-1
        /// </TestCaseID>
        public IVCLTraverseProject AddTraverseProject()
        {
            Project vircomProject = Server.TheServer.TheProjects.Add();
            IVCLTraverseProject vclTraverseProj = new VCLTraverseProject(vircomProject);
            return vclTraverseProj;
        }
    }
}
