// Stand-in for the office program's feature codes (Brimeto.Vce.Data.FeatureCoding). Not the real one.
using System;
using System.Collections.Generic;
using Brimeto.Vce.Data.LogMessage;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Interfaces.FeatureCoding;

namespace Brimeto.Vce.Data.FeatureCoding
{
    public abstract class Attribute
    {
        protected Attribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class DoubleAttribute : Attribute
    {
        public DoubleAttribute(string name, double value) : base(name, value)
        {
        }
    }

    public class IntegerAttribute : Attribute
    {
        public IntegerAttribute(string name, int value) : base(name, value)
        {
        }
    }

    public class StringAttribute : Attribute
    {
        public StringAttribute(string name, string value) : base(name, value)
        {
        }
    }

    public class DateAttribute : Attribute
    {
        public DateAttribute(string name, DateTime value) : base(name, value)
        {
        }
    }

    public class TimeAttribute : Attribute
    {
        public TimeAttribute(string name, DateTime value) : base(name, value)
        {
        }
    }

    public class ListAttribute : Attribute
    {
        public ListAttribute(string name, string value) : base(name, value)
        {
        }
    }

    public class FileAttribute : Attribute
    {
        public FileAttribute(string name, string value) : base(name, value)
        {
        }
    }

    public class PhotoAttribute : Attribute
    {
        public PhotoAttribute(string name, string value) : base(name, value)
        {
        }
    }

    public class Feature
    {
        public Feature(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<Attribute> Attributes { get; } = new List<Attribute>();

        public void Add(Attribute attribute)
        {
            Attributes.Add(attribute);
        }
    }

    public class FeatureCode
    {
        public FeatureCode(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public List<Feature> Features { get; } = new List<Feature>();

        public Feature Add(string name)
        {
            Feature feature = new Feature(name);
            Features.Add(feature);
            return feature;
        }
    }

    public static class FeatureCodeImportHelper
    {
        public static void CreateFeatureCodes(RDPoint point, FeatureCode featureCode, DuplicationHelper duplicationHelper, MediaFilePoints mediaFilePoints)
        {
            ((IFeatureCodeHost)point).FeatureCodes.Add(featureCode);
        }

        public static void LogFileOrPhotoAttributeValueMissingWarning(IEnumerable<FeatureCode> featureCodes, ImportInformation importInformation)
        {
            foreach (FeatureCode featureCode in featureCodes)
            {
                foreach (Feature feature in featureCode.Features)
                {
                    foreach (Attribute attribute in feature.Attributes)
                    {
                        if ((attribute is FileAttribute || attribute is PhotoAttribute) && string.IsNullOrEmpty((string)attribute.Value))
                        {
                            importInformation.AddMessage(ReportMessageType.Warning, attribute.Name, 0);
                        }
                    }
                }
            }
        }
    }
}
