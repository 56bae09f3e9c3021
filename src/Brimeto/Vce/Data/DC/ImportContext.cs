/*
 * Collects feature codes per host during an import. Add looks up the host's entry with a linear
 * search that compares hosts by reference, because the interface type has no == overload. On first
 * use it appends a new entry, so entries keep the order in which their hosts first appeared.
 * ProvideFeatureCodes hands the collected entries out as an array.
 */
using System.Collections.Generic;
using Brimeto.Vce.Data.FeatureCoding;
using Brimeto.Vce.Interfaces.FeatureCoding;

namespace Brimeto.Vce.Data.DC
{
    /// <summary>
    /// The feature codes that an import gathers, kept by the raw data they belong to, in the order
    /// they were first added.
    /// </summary>
    internal class ImportContext
    {
        private readonly List<HostFeatureCodes> hosts = new List<HostFeatureCodes>();

        public void Add(IFeatureCodeHost host, FeatureCode featureCode)
        {
            HostFeatureCodes entry = hosts.Find(delegate(HostFeatureCodes h) { return h.Host == host; });
            if (entry == null)
            {
                entry = new HostFeatureCodes(host);
                hosts.Add(entry);
            }
            // There is no duplicate check, so adding the same code twice stores it twice.
            entry.Codes.Add(featureCode);
        }

        public HostFeatureCodes[] ProvideFeatureCodes()
        {
            // The array is new, but it holds the same entry objects, so codes added later still
            // show up through entries already handed out.
            return hosts.ToArray();
        }

        internal class HostFeatureCodes
        {
            private readonly IFeatureCodeHost host;
            /// <summary>
            /// This is the same list that FeatureCodes exposes read-only; Add writes to it
            /// directly.
            /// </summary>
            internal readonly List<FeatureCode> Codes = new List<FeatureCode>();

            public HostFeatureCodes(IFeatureCodeHost host)
            {
                this.host = host;
            }

            public IFeatureCodeHost Host
            {
                get { return host; }
            }

            public IEnumerable<FeatureCode> FeatureCodes
            {
                get { return Codes; }
            }
        }
    }
}
