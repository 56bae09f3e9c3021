// Stand-in for the office program's import bookkeeping (Brimeto.Vce.Data). Not the real one.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.LogMessage;
using Brimeto.Vce.Data.RawData;

namespace Brimeto.Vce.Data
{
    public class ImportInformation
    {
        private static readonly ConditionalWeakTable<Project, ImportInformation> informations = new ConditionalWeakTable<Project, ImportInformation>();

        private readonly List<string> files = new List<string>();
        private readonly List<(ReportMessageType Type, string Text, uint SerialNumber)> messages = new List<(ReportMessageType Type, string Text, uint SerialNumber)>();

        public static ImportInformation GetImportInformation(Project project)
        {
            return informations.GetValue(project, p => new ImportInformation());
        }

        public IReadOnlyList<string> Files
        {
            get { return files; }
        }

        public IReadOnlyList<(ReportMessageType Type, string Text, uint SerialNumber)> Messages
        {
            get { return messages; }
        }

        public void AddFile(string fileName)
        {
            files.Add(fileName);
        }

        public void AddMessage(ReportMessageType type, string text, uint serialNumber)
        {
            messages.Add((type, text, serialNumber));
        }
    }

    public class QualityMarkingFlag
    {
        public enum Type
        {
        }

        internal QualityMarkingFlag(uint serialNumber, string name, Type flagType, string text)
        {
            SerialNumber = serialNumber;
            Name = name;
            FlagType = flagType;
            Text = text;
        }

        public uint SerialNumber { get; }

        public string Name { get; }

        public Type FlagType { get; }

        public string Text { get; }
    }

    public class QualityFlagManager
    {
        private static readonly ConditionalWeakTable<Project, QualityFlagManager> managers = new ConditionalWeakTable<Project, QualityFlagManager>();

        private readonly List<QualityMarkingFlag> flags = new List<QualityMarkingFlag>();

        public static QualityFlagManager ProvideManager(Project project)
        {
            return managers.GetValue(project, p => new QualityFlagManager());
        }

        public IReadOnlyList<QualityMarkingFlag> Flags
        {
            get { return flags; }
        }

        public void AddFlag(uint serialNumber, string name, QualityMarkingFlag.Type flagType, string text)
        {
            flags.Add(new QualityMarkingFlag(serialNumber, name, flagType, text));
        }
    }

    public class DuplicationHelper
    {
        private readonly Dictionary<IUniquelyIdentifyImportedData, int> importIds = new Dictionary<IUniquelyIdentifyImportedData, int>();

        public IReadOnlyDictionary<IUniquelyIdentifyImportedData, int> ImportIDs
        {
            get { return importIds; }
        }

        public void AddImportID(int importId, IUniquelyIdentifyImportedData data)
        {
            importIds[data] = importId;
        }

        public void AddImportID(IEnumerable rawData, int importId)
        {
            foreach (object item in rawData)
            {
                IUniquelyIdentifyImportedData data = item as IUniquelyIdentifyImportedData;
                if (data != null && !importIds.ContainsKey(data))
                {
                    importIds[data] = importId;
                }
            }
        }
    }
}
