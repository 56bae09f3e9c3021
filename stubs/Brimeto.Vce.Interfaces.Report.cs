// Stand-in for the office program's report interfaces (Brimeto.Vce.Interfaces.Report). Not the real one:
// only the members that the project's code uses, written from its callers.
using System.Xml;

namespace Brimeto.Vce.Interfaces.Report
{
    public interface IReportContext
    {
    }

    public interface IReportNode
    {
        IReportNode CreateChildNode(string name);

        void AddAttribute(string name, object value);

        void Add(string name, double value);
    }

    public interface IReportEntity
    {
        XmlNode Schema { get; }

        string TypeName { get; }

        void Write(IReportNode reportNode, IReportContext context);
    }
}
