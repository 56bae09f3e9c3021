// Stand-in for the office program's core (Brimeto.Vce.Core): component factory and transactions. Not the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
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
}
