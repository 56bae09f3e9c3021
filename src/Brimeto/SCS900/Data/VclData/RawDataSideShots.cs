using System;
using System.Collections.Generic;
using Brimeto.Vce.Data.RawData;

namespace Brimeto.SCS900.Data.VclData
{
	public abstract class SideShotsBufferBase
	{
		public SideShotsBufferBase(RawDataCache rawDataAccess)
		{
			m_rawDataCache = rawDataAccess;
		}
		protected RawDataCache m_rawDataCache;
		protected abstract RawDataContainer.HasPointCoordinate HasPointCoordinate
		{
			get;
		}

		private readonly Dictionary<uint, bool> isSideShotDictionary = new Dictionary<uint, bool>();
		
		public bool IsSideShot(uint pointSerialNR)
		{
			bool Result;
			if (!isSideShotDictionary.TryGetValue(pointSerialNR, out Result))
			{
				isSideShotDictionary[pointSerialNR] = Result = RawDataContainer.IsSideShotForCompEngine(m_rawDataCache.IRawDataAccess, pointSerialNR, this.HasPointCoordinate);
			}
			return Result;
		}
	}

	public class RawDataSideShots : SideShotsBufferBase
	{
        public RawDataSideShots(RawDataCache rawDataAccess) : base(rawDataAccess)
        {
        }

		protected override RawDataContainer.HasPointCoordinate HasPointCoordinate
		{
			get
			{
				return HasPointCoordinatefromRawData;
			}
		}

		bool HasPointCoordinatefromRawData(uint pointSerialNR)
		{
			return false;
		}
	}
	/// <summary>
	/// Class <c>ProjectSideShots</c> defines identity of side shots from project
	/// </summary>
	public class ProjectSideShots : SideShotsBufferBase
	{
		//ISDV-2883 - Adding contructor with Ignored coordinate types to be considered for observation Quality check
		public ProjectSideShots(RawDataCache rawDataAccess, Brimeto.Vce.Core.Components.Project project, Type[] ignoredCoordTypes) : base(rawDataAccess)
        {
			m_project = project;
			m_ignoredCoordinateTypes = ignoredCoordTypes;
        }
        /// <summary>
        /// Class <c>ProjectSideShots</c> defines side shots based on point quality
        /// </summary>
        /// <param name="rawDataAccess"> - raw data containing side shots</param>
        /// <param name="project"> - project containing all encountered point, with coordinates</param>
        /// <param name="fixedQualities"> - point qualities, which can not be side shots</param>
		//ISDV-2883 - Adding contructor with Ignored coordinate types to be considered for observation Quality check
		public ProjectSideShots(RawDataCache rawDataAccess, Brimeto.Vce.Core.Components.Project project,
            System.Collections.ICollection fixedQualities, Type[] ignoredCoordTypes) : base(rawDataAccess)
        {
            m_fixedQualities.AddRange(fixedQualities);
            m_project = project;
            m_ignoredCoordinateTypes = ignoredCoordTypes;
        }
        /// <summary>
        /// Class <c>ProjectSideShots</c> defines side shots based on point quality
        /// </summary>
        /// <param name="rawDataAccess"> - raw data containing side shots</param>
        /// <param name="project"> - project containing all encountered point, with coordinates</param>
        /// <param name="fixedQualities"> - point qualities, which can not be side shots</param>
		public ProjectSideShots(RawDataCache rawDataAccess, Brimeto.Vce.Core.Components.Project project, 
            System.Collections.ICollection fixedQualities) : base(rawDataAccess)
		{
            m_fixedQualities.AddRange(fixedQualities);
            m_project = project;
		}

		protected override RawDataContainer.HasPointCoordinate HasPointCoordinate
		{
			get
			{
				return HasPointCoordinatefromProject;
			}
		}

		bool HasPointCoordinatefromProject(uint pointSerialNR)
		{
			Brimeto.Vce.Coordinates.Point point = (Brimeto.Vce.Coordinates.Point)m_project.Concordance[pointSerialNR];
			foreach (Brimeto.Vce.Coordinates.CoordQuality quality in m_fixedQualities)
			{
				Brimeto.Vce.Coordinates.CoordinateCollection coords;
				if (m_ignoredCoordinateTypes.Length > 0)
                {
					coords = Brimeto.Vce.Coordinates.CoordinateCollection.Exclude(point.Coordinates, m_ignoredCoordinateTypes);
				}
				else {
					coords = point.Coordinates;
				}
				System.Collections.Hashtable missing;
				Brimeto.Vce.Coordinates.CoordinateManager_NoCoordinateTransformation coordinatemanager = new Brimeto.Vce.Coordinates.CoordinateManager_NoCoordinateTransformation(coords);

				System.Collections.IList list = CoordinateRegistry.GetComponentTypesAtQuality(
                    coordinatemanager.GetBestPosition_NoCoordinateTransformation(Brimeto.Vce.Coordinates.CoordType.GridNEEHlocal, 
                    out missing), quality, false);

				if (list.Count != 0)
				{
					return true;
				}
			}
			return false;
		}

		private Brimeto.Vce.Core.Components.Project m_project;
		private System.Collections.ArrayList m_fixedQualities = new System.Collections.ArrayList();
		//ISDV-2883
		private readonly System.Type[] m_ignoredCoordinateTypes = new System.Type[] 
        {
		};
    }
}
