// Stand-in for the office program's core (Brimeto.Vce.Core): component factory and transactions. Not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.RawData;

namespace Brimeto.Vce.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ImportAttribute : Attribute
    {
    }

    public static class ComponentFactory
    {
        private static readonly Hashtable factories = CollectFactories();

        public static void AddFactory(Guid guid, Type type)
        {
            factories[guid] = type;
        }

        internal static object Create(Guid guid, uint serialNumber)
        {
            Type type = (Type)factories[guid];
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(uint) });
            if (constructor != null)
            {
                return constructor.Invoke(new object[] { serialNumber });
            }
            return Activator.CreateInstance(type);
        }

        private static Hashtable CollectFactories()
        {
            Hashtable table = new Hashtable();
            foreach (Type type in typeof(ComponentFactory).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(RawDataBase).IsAssignableFrom(type))
                {
                    continue;
                }
                GuidAttribute guid = type.GetCustomAttribute<GuidAttribute>(false);
                if (guid != null)
                {
                    table[new Guid(guid.Value)] = type;
                }
            }
            return table;
        }
    }

    public class TransactionCollector
    {
        private readonly List<Action> undoActions = new List<Action>();

        public int MarkMethodBegin()
        {
            return undoActions.Count;
        }

        public void UndoMethod(int mark)
        {
            for (int i = undoActions.Count - 1; i >= mark; i--)
            {
                Action undo = undoActions[i];
                undoActions.RemoveAt(i);
                undo();
            }
        }

        internal void Record(Action undo)
        {
            undoActions.Add(undo);
        }
    }

    public class TransactMethodCall : IDisposable
    {
        private readonly TransactionCollector collector;
        private readonly int mark;
        private bool committed;

        public TransactMethodCall(TransactionCollector collector)
        {
            this.collector = collector;
            mark = collector.MarkMethodBegin();
        }

        public void Commit()
        {
            committed = true;
        }

        public void Dispose()
        {
            if (!committed)
            {
                collector.UndoMethod(mark);
            }
        }
    }
    public enum CommandGranularity
    {
        Command = 0,
        GcCreate = 1,
    }

    /// <summary>Keeps the open undo marks of a project: a begin mark opens a labelled step, an end mark closes it.</summary>
    public class TransactionManager
    {
        private readonly Stack<KeyValuePair<CommandGranularity, string>> openMarks = new Stack<KeyValuePair<CommandGranularity, string>>();

        public int OpenMarks => openMarks.Count;

        public void AddBeginMark(CommandGranularity granularity, string label)
        {
            openMarks.Push(new KeyValuePair<CommandGranularity, string>(granularity, label));
        }

        public void AddEndMark(CommandGranularity granularity)
        {
            if (openMarks.Count == 0 || openMarks.Peek().Key != granularity)
            {
                throw new InvalidOperationException("No open " + granularity + " mark.");
            }
            openMarks.Pop();
        }
    }

    public class Server
    {
        private static readonly Server theServer = new Server();

        private readonly List<string> snapInAssemblies = new List<string>();

        private Server()
        {
        }

        public static Server TheServer => theServer;

        public bool NotInitialized { get; private set; } = true;

        public Projects TheProjects { get; } = new Projects();

        public IEnumerable<string> RegisteredSnapIns => snapInAssemblies;

        /// <summary>Starts the engine: the prism library is the one the engine starts with.</summary>
        public void Initialize()
        {
            Brimeto.Geodetic.Optical.Library.Manager.Reset();
            NotInitialized = false;
        }

        public void RegisterSnapInFromAssembly(string assemblyName)
        {
            if (!snapInAssemblies.Contains(assemblyName))
            {
                snapInAssemblies.Add(assemblyName);
            }
        }

        public void Dispose()
        {
            TheProjects.CloseAll();
            snapInAssemblies.Clear();
            NotInitialized = true;
        }
    }

    /// <summary>
    /// The open projects. The project file is read and written by the two hooks ProjectFileReader and
    /// ProjectFileWriter (the stand-in's plain text format); without them Open and SaveAs throw.
    /// </summary>
    public class Projects : IEnumerable<Project>
    {
        private readonly List<Project> open = new List<Project>();

        public static Func<string, Project> ProjectFileReader { get; set; }

        public static Action<Project, string> ProjectFileWriter { get; set; }

        public int Count => open.Count;

        public Project Add()
        {
            Project project = new Project();
            open.Add(project);
            return project;
        }

        public Project Open(string fileName, bool exclusiveAccess)
        {
            if (ProjectFileReader == null)
            {
                throw new NotImplementedException("project file");
            }
            Project project = ProjectFileReader(fileName);
            project.FileName = fileName;
            open.Add(project);
            return project;
        }

        public void Close(Project project)
        {
            open.Remove(project);
        }

        public void CloseAll()
        {
            open.Clear();
        }

        public static void SaveAs(Project project, string fileName, bool exclusiveAccess)
        {
            if (ProjectFileWriter == null)
            {
                throw new NotImplementedException("project file");
            }
            ProjectFileWriter(project, fileName);
            project.FileName = fileName;
        }

        public IEnumerator<Project> GetEnumerator()
        {
            return open.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Thrown when a project file names component types that are not registered.</summary>
    public class UnknownComponentTypesException : Exception
    {
        public UnknownComponentTypesException(IEnumerable<string> missingComponents)
            : base("Unknown component types: " + string.Join(", ", missingComponents))
        {
            MissingComponents = new List<string>(missingComponents);
        }

        public IEnumerable<string> MissingComponents { get; }
    }

    /// <summary>A list of the entities an item holds (such as its inspection criteria).</summary>
    public class EntityContainerAsList : IEnumerable
    {
        private readonly List<object> entities = new List<object>();

        public EntityContainerAsList()
        {
        }

        public EntityContainerAsList(IEnumerable entities)
        {
            foreach (object entity in entities)
            {
                this.entities.Add(entity);
            }
        }

        public int Count => entities.Count;

        public object this[int index] => entities[index];

        public void Add(object entity)
        {
            entities.Add(entity);
        }

        public IEnumerator GetEnumerator()
        {
            return entities.GetEnumerator();
        }
    }
}
