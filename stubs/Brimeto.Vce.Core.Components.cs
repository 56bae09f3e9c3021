// Stand-in for the office program's project (Brimeto.Vce.Core.Components). Not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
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
        private static uint lastProjectSerialNumber;

        private readonly Dictionary<MandatoryContainers, IMemberManagement> memberContainers = new Dictionary<MandatoryContainers, IMemberManagement>();

        private uint lastSerialNumber;

        public Project()
        {
            SerialNumber = ++lastProjectSerialNumber;
        }

        public uint SerialNumber { get; set; }

        public string FileName { get; set; }

        public IUnits Units { get; } = new ProjectUnits();

        public TransactionCollector TransactionCollector { get; } = new TransactionCollector();

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public Concordance Concordance { get; } = new Concordance();

        /// <summary>The world views (WorldView, DefaultWorldView) are WorldView objects, Layers is the LayerCollection.</summary>
        public IMemberManagement GetMemberContainer(MandatoryContainers container)
        {
            IMemberManagement member;
            if (!memberContainers.TryGetValue(container, out member))
            {
                switch (container)
                {
                    case MandatoryContainers.WorldView:
                    case MandatoryContainers.DefaultWorldView:
                        member = new WorldView(this);
                        break;
                    case MandatoryContainers.Layers:
                        member = new LayerCollection();
                        break;
                    default:
                        member = new MemberContainer();
                        break;
                }
                memberContainers.Add(container, member);
            }
            return member;
        }

        /// <summary>A serial number no entity of the project has yet.</summary>
        internal uint NextSerialNumber()
        {
            do
            {
                lastSerialNumber++;
            }
            while (Concordance.Lookup(lastSerialNumber) != null);
            return lastSerialNumber;
        }
    }

    /// <summary>The items of a view of the project (snap-ins), each registered by serial number in the project's concordance.</summary>
    public class WorldView : IMemberManagement
    {
        private readonly List<object> members = new List<object>();
        private readonly Dictionary<object, uint> serialNumbers = new Dictionary<object, uint>();

        public WorldView(Project hostingProject)
        {
            HostingProject = hostingProject;
        }

        public Project HostingProject { get; }

        public int Count => members.Count;

        /// <summary>Creates an item of the given type (through its (uint serialNumber) constructor when it has one) and adds it.</summary>
        public object Add(Type type)
        {
            uint serialNumber = HostingProject.NextSerialNumber();
            ConstructorInfo constructor = type.GetConstructor(new[] { typeof(uint) });
            object member = constructor != null ? constructor.Invoke(new object[] { serialNumber }) : Activator.CreateInstance(type);
            Add(member, serialNumber);
            return member;
        }

        /// <summary>Adds an item that already has its serial number.</summary>
        public void Add(object member, uint serialNumber)
        {
            members.Add(member);
            serialNumbers[member] = serialNumber;
            HostingProject.Concordance.Register(serialNumber, member);
        }

        public void Remove(uint serialNumber)
        {
            object member = members.FirstOrDefault(m => serialNumbers[m] == serialNumber);
            if (member == null)
            {
                return;
            }
            members.Remove(member);
            serialNumbers.Remove(member);
            HostingProject.Concordance.Unregister(serialNumber);
        }

        public uint SerialNumberOf(object member)
        {
            return serialNumbers[member];
        }

        public IEnumerator GetEnumerator()
        {
            return members.GetEnumerator();
        }
    }

    public class Layer
    {
        public Layer(uint serialNumber, string name, bool visible, Color color, int lineWeight)
        {
            SerialNumber = serialNumber;
            Name = name;
            Visible = visible;
            Color = color;
            LineWeight = lineWeight;
        }

        public uint SerialNumber { get; }

        public string Name { get; }

        public bool Visible { get; }

        /// <summary>Color.Empty when the layer sets no colour.</summary>
        public Color Color { get; }

        /// <summary>Negative when the layer sets no line weight.</summary>
        public int LineWeight { get; }
    }

    /// <summary>The project's layers by serial number; as a rendering filter it gives each layer's overrides.</summary>
    public class LayerCollection : IMemberManagement, IRenderingFilter
    {
        private readonly List<Layer> layers = new List<Layer>();

        public void Add(Layer layer)
        {
            layers.Add(layer);
        }

        public object Lookup(uint serialNumber)
        {
            return layers.FirstOrDefault(l => l.SerialNumber == serialNumber);
        }

        public OverrideByLayer GetLayerOverride(uint layer)
        {
            Layer found = Lookup(layer) as Layer;
            return found == null ? null : new OverrideByLayer(found.Visible, found.Color, found.LineWeight);
        }

        public IEnumerator GetEnumerator()
        {
            return layers.GetEnumerator();
        }
    }

    public class OverrideByLayer
    {
        public OverrideByLayer(bool visible, Color byLayerColor, int byLayerLineWeight)
        {
            Visible = visible;
            ByLayerColor = byLayerColor;
            ByLayerLineWeight = byLayerLineWeight;
        }

        public bool Visible { get; }

        public Color ByLayerColor { get; }

        public int ByLayerLineWeight { get; }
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

        /// <summary>The point that a raw-data item names: a station's own point, an observation's target.</summary>
        public IEnumerable GetIsObservedBy(uint stationSerial)
        {
            RDPoint item = Lookup(stationSerial) as RDPoint;
            List<object> observed = new List<object>();
            if (item == null || item.RawDataBlock == null || item.RawDataBlock.HostingProject == null)
            {
                return observed;
            }
            object point = RawDataContainer.ProvideRawDataContainer(item.RawDataBlock.HostingProject).ProvidePoint(item.PointID);
            if (point != null)
            {
                observed.Add(point);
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
