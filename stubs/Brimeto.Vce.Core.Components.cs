// Stand-in for the office program's project (Brimeto.Vce.Core.Components). Not the real one.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Interfaces.Client;
using Brimeto.Vce.Interfaces.Core;
using Brimeto.Vce.Interfaces.SnapIn;
using Brimeto.Vce.Interfaces.Units;

namespace Brimeto.Vce.Core.Components
{
    public class Project : IProject
    {
        private readonly Dictionary<MandatoryContainers, IMemberManagement> memberContainers = new Dictionary<MandatoryContainers, IMemberManagement>();

        public IUnits Units { get; } = new ProjectUnits();

        public TransactionCollector TransactionCollector { get; } = new TransactionCollector();

        public Concordance Concordance { get; } = new Concordance();

        public IMemberManagement GetMemberContainer(MandatoryContainers container)
        {
            IMemberManagement member;
            if (!memberContainers.TryGetValue(container, out member))
            {
                member = new MemberContainer();
                memberContainers.Add(container, member);
            }
            return member;
        }
    }

    public class MemberContainer : IMemberManagement
    {
        private readonly List<object> members = new List<object>();

        public void Add(object member)
        {
            members.Add(member);
        }

        public IEnumerator GetEnumerator()
        {
            return members.GetEnumerator();
        }
    }

    public class Concordance : IConcordanceAccess
    {
        private readonly Dictionary<uint, object> entities = new Dictionary<uint, object>();

        public object this[uint serialNumber]
        {
            get { return Lookup(serialNumber); }
        }

        public object Lookup(uint serialNumber)
        {
            object entity;
            entities.TryGetValue(serialNumber, out entity);
            return entity;
        }

        public IEnumerable GetIsObservedBy(uint stationSerial)
        {
            RDStationBase station = Lookup(stationSerial) as RDStationBase;
            List<object> observed = new List<object>();
            if (station == null || station.RawDataBlock == null || station.RawDataBlock.HostingProject == null)
            {
                return observed;
            }
            RawDataContainer container = RawDataContainer.ProvideRawDataContainer(station.RawDataBlock.HostingProject);
            foreach (RDGenericObs observation in station.ObservationsUnsorted)
            {
                object point = container.ProvidePoint(observation.PointID);
                if (point != null && !observed.Contains(point))
                {
                    observed.Add(point);
                }
            }
            return observed;
        }

        internal void Register(uint serialNumber, object entity)
        {
            entities[serialNumber] = entity;
        }

        internal void Unregister(uint serialNumber)
        {
            entities.Remove(serialNumber);
        }
    }
}
