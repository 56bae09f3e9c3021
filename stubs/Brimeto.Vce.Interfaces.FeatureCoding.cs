// Stand-in for the office program's feature-coding interfaces (Brimeto.Vce.Interfaces.FeatureCoding). Not the real one.
using System.Collections.Generic;
using Brimeto.Vce.Data.FeatureCoding;

namespace Brimeto.Vce.Interfaces.FeatureCoding
{
    public interface IFeatureCodeHost
    {
        IList<FeatureCode> FeatureCodes { get; }
    }
}
