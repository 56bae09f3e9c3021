/*
 * Brings up the shared Server singleton and registers a fixed set of snap-ins by type name. Setup
 * runs only when the first instance is constructed while the server reports that it is not
 * initialized. A static counter tracks live instances: each constructor increments it and each
 * finalizer decrements it, so later instances skip setup while earlier ones are still alive.
 * CloseAll closes every project in the server's project collection. TeardownProject does the same
 * and then disposes the server even if closing throws.
 */
using Brimeto.Vce.Alignment;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data.Construction;
using Brimeto.Vce.Data.GNSSData;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Results;
using Brimeto.Vce.Data.SCS;
using Brimeto.Vce.Data.SCS.Utilities;
using Brimeto.Vce.Data.Scanning;
using Brimeto.Vce.Features;
using Brimeto.Vce.Geometry;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Interfaces;
using Brimeto.Vce.Persistence;
using Brimeto.Vce.Units;
using Brimeto.Vce.SyncServiceIntegration;
using Brimeto.Vce.Reports;
using Brimeto.Vce.Data;


namespace Brimeto.SCS900.Data.VclData
{
  /// <summary>
  /// This class sets up the base objects necessary to access VCL code.
  /// </summary>
  public class VclProjectSetup
  {
    public VclProjectSetup()
    {
      if ( k_VCLInitialized == 0 )
      {
        if (Server.TheServer.NotInitialized)
        {
          SetupProjects();
        }
      }
      // Counted whether or not setup ran, so a second instance created while the first is alive
      // sees a non-zero count and skips the setup check.
      k_VCLInitialized++;
    }
    /// <summary>
    /// Runs only on finalization, so the count drops after garbage collection rather than when the
    /// last reference is released.
    /// </summary>
    ~VclProjectSetup()
    {
      k_VCLInitialized--;
    }

    public void SetupProjects()
    {
      Server theServer = Server.TheServer;     
      // Initialize must come before any registration, because the snap-ins register against the
      // initialized server.
      theServer.Initialize();
      // Each snap-in is identified by its fully qualified type name, and they are registered in
      // exactly the order listed.
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Alignment.AlignmentProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Features.FeaturesProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Coordinates.CoordinatesProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Gem.GemProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.Construction.ConstructionDataProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.COGO.COGODataProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.GNSSData.GNSSDataProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.RawData.RawDataProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.Results.ResultsProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.SCS.SCSDataProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Data.Scanning.ScanningDataProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.SyncServiceIntegration.SyncServiceIntegrationProject" );
      theServer.RegisterSnapInFromAssembly( "Brimeto.Vce.Reports.Reports" );
    }

    public void CloseAll()
    {
      Server theServer = Server.TheServer;
      Projects allProjects = theServer.TheProjects;
      allProjects.CloseAll();
    }

    /// <summary>
    /// Use this instead of CloseAll when the server itself must be shut down as well as its
    /// projects.
    /// </summary>
    public void TeardownProject()
    {
      try
      {
        Server theServer = Server.TheServer;
        Projects allProjects = theServer.TheProjects;
        allProjects.CloseAll();
      }
      finally
      {
        // Placed in finally so the server is disposed even when CloseAll throws; the exception
        // still propagates after disposal.
        Server.TheServer.Dispose();
      }
    }

    /// <summary>
    /// Shared by all instances and starting at zero, so only a construction seen at count zero can
    /// trigger setup.
    /// </summary>
    static int k_VCLInitialized = 0;

  }
}
