/*
 * Holds a corridor and the road facts given at construction: its name, whether it has cross
 * sections and a template, and its start and end station points. It answers station-equation
 * queries from that corridor's horizontal alignment. The alignment is found again on every query
 * by going from the corridor to its site, then to the hosting project, then looking up the
 * alignment serial number. When there is no corridor or no alignment, the queries report zero
 * equations.
 */
using System.Linq;


using Brimeto.Vce.Alignment;
using Brimeto.Vce.Core;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data;
using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Interfaces;
using Brimeto.Vce.Persistence;
using Brimeto.Vce.Coordinates.Projections;

using Brimeto.SCS900.Data.VclData;

using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Logging;
using Brimeto.SCS900.Framework.Units;

using Brimeto.SCS900.Framework.Utilities;
using BrimetoVce = Brimeto.Vce;
using static Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.Data.VclData{
	public class VclRoadInfo{	
		public string ActiveRoadName { get; private set; }
		public bool HasXSection { get; private set; }
		public bool HasTemplate { get; private set; }
		public StationPoint StartStationPoint { get; private set; }
		public StationPoint EndStationPoint { get; private set; }		
		public IVCLCorridor RoadwayObject { get; private set; }
		
		public VclRoadInfo(IVCLCorridor corridor, string sActiveRoadName, bool bHasXSection, bool bHasTemplate, StationPoint startStationAndLocation, StationPoint endStationAndLocation){
            this.ActiveRoadName = sActiveRoadName;
            this.HasXSection = bHasXSection;
            this.HasTemplate = bHasTemplate;
            this.StartStationPoint = startStationAndLocation;
            this.EndStationPoint = endStationAndLocation;
		    this.RoadwayObject = corridor;
		}

        /// <summary>
        /// True only when the count is above zero, so a missing corridor or alignment reads as
        /// having no equations.
        /// </summary>
        public bool HasStationEquations()
        {
            if (GetNumberOfStationEquations() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-resolved on every read, since nothing is cached. It returns null when there is no
        /// corridor or when the alignment serial number is zero or negative. Callers must treat
        /// null as an empty table.
        /// </summary>
        private IVCLStationEquationTable StationEquationTable
        {
            get
            {
                if (RoadwayObject == null)
                {
                    return null;
                }

                IVCLWorldView worldView = RoadwayObject.Site;                                

                IVCLProject project = worldView.HostingProject;

                if (RoadwayObject.HorizontalAlignmentSerialNumber <= 0)
                {
                    return null;
                }

                IVCLProfileView projectableObject = project.Lookup(RoadwayObject.HorizontalAlignmentSerialNumber);
                IVCLHorizontalAlignment mHorizontalAlignment = projectableObject.HorizontalAlignment;
                return mHorizontalAlignment.StationTable;
            }
        }

        /// <summary>
        /// Reads the table property twice (null check, then Count), so the lookup chain runs twice
        /// per call.
        /// </summary>
        public int GetNumberOfStationEquations()
        {
            int retval = 0;

            if (this.StationEquationTable != null)
            {
                retval = this.StationEquationTable.Count;
            }

            return retval;
        }

        /// <summary>
        /// Returns false and leaves both ref arguments unchanged when ndx is at or past the count,
        /// including whenever the count is 0. For example, with 2 equations, ndx 2 returns false
        /// and ndx 1 returns the second pair.
        /// </summary>
        public bool GetStationEquation(int ndx, ref double backStation, ref double aheadStation)
        {
            if (ndx >= this.GetNumberOfStationEquations())
            {
                return false;
            }

            IVCLStationEquation stationEquation = this.StationEquationTable.GetStationEquation(ndx);

            backStation = stationEquation.Back;
            aheadStation = stationEquation.Ahead;

            return true;
        }
	}
	
}
