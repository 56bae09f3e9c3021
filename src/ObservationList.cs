/*
 * Holds RecordBase records in order and searches backwards or forwards from a position for the
 * nearest record, or all records, of a given type. A record matches when its runtime type is the
 * given class or derives from it, or when the given type is an interface that the record's type
 * implements. Foreach over the list uses a nested enumerator that reads the list live by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brimeto.Vce.Data.RawData;

internal class ObservationList : System.Collections.CollectionBase
{
    public void Add(RecordBase record)
    {
        base.List.Add((object)record);
    }

    public RecordBase this[int index]
    {
        get { return (RecordBase)base.List[index]; }
    }

    /// <summary>
    /// Declared with new, so it replaces the base enumerator only when called through an
    /// ObservationList reference; through IEnumerable or CollectionBase the base enumerator is
    /// used.
    /// </summary>
    public new System.Collections.IEnumerator GetEnumerator()
    {
        return new ObservationList.ObservationListEnumerator(this);
    }

    internal RecordBase FindPrevious(System.Type type, int startIndex)
    {
        int foundIndex;
        return FindPreviousIndexed(type, startIndex, out foundIndex);
    }

    /// <summary>
    /// Scans from startIndex - 1 down to 0, so the record at startIndex itself is never checked;
    /// with no match foundIndex is -1 and null is returned.
    /// </summary>
    internal RecordBase FindPreviousIndexed(System.Type type, int startIndex, out int foundIndex)
    {
        for (int index = startIndex - 1; index >= 0; index--)
        {
            if (this.ImplementsTypeAt(index, type) || this.InheritsTypeAt(index, type))
            {
                foundIndex = index;
                return this[index];
            }
        }

        foundIndex = -1;
        return null;
    }

    /// <summary>
    /// startIndex must exceed endIndex or ArgumentException is thrown; the scan covers startIndex -
    /// 1 down to endIndex inclusive. Matches are gathered latest first and reversed when
    /// latestFirst is false, so start 5, end 2 with matches at 4 and 2 gives [4, 2] or [2, 4].
    /// </summary>
    internal System.Collections.IList CollectPreviousMatches(System.Type type, int startIndex, int endIndex, bool latestFirst)
    {
        if (startIndex <= endIndex)
        {
            throw new System.ArgumentException();
        }

        System.Collections.IList matches = new System.Collections.ArrayList();
        for (int index = startIndex - 1; index >= endIndex; index--)
        {
            if (this.ImplementsTypeAt(index, type) || this.InheritsTypeAt(index, type))
            {
                matches.Add(this[index]);
            }
        }

        if (latestFirst || matches.Count <= 1)
        {
            return matches;
        }

        System.Collections.IList reversed = new System.Collections.ArrayList();
        for (int index = matches.Count - 1; index >= 0; index--)
        {
            reversed.Add(matches[index]);
        }

        return reversed;
    }

    internal RecordBase FindNext(System.Type type, int startIndex)
    {
        int foundIndex;
        return FindNextIndexed(type, startIndex, out foundIndex);
    }

    /// <summary>
    /// Scans from startIndex + 1 to the end; passing -1 searches from the first record.
    /// </summary>
    internal RecordBase FindNextIndexed(System.Type type, int startIndex, out int foundIndex)
    {
        for (int index = startIndex + 1; index < base.Count; index++)
        {
            if (this.ImplementsTypeAt(index, type) || this.InheritsTypeAt(index, type))
            {
                foundIndex = index;
                return this[index];
            }
        }

        foundIndex = -1;
        return null;
    }

    /// <summary>
    /// Returns false when interfaceType is not an interface, and walks the base type chain until it
    /// runs out.
    /// </summary>
    public static bool ImplementsInterface(System.Type type, System.Type interfaceType)
    {
        if (type == null)
        {
            return false;
        }

        if (!interfaceType.IsInterface)
        {
            return false;
        }

        System.Type[] interfaces = type.GetInterfaces();
        for (int i = 0; i < interfaces.Length; i++)
        {
            if (interfaces[i] == interfaceType)
            {
                return true;
            }
        }

        return ObservationList.ImplementsInterface(type.BaseType, interfaceType);
    }

    public static bool InheritsFrom(System.Type type, System.Type baseType)
    {
        if (type == null)
        {
            return false;
        }

        if (type == baseType)
        {
            return true;
        }

        return ObservationList.InheritsFrom(type.BaseType, baseType);
    }

    internal bool ImplementsTypeAt(int index, System.Type type)
    {
        RecordBase record = (RecordBase)base.List[index];
        return ObservationList.ImplementsInterface(record.GetType(), type);
    }

    internal bool InheritsTypeAt(int index, System.Type type)
    {
        RecordBase record = (RecordBase)base.List[index];
        return ObservationList.InheritsFrom(record.GetType(), type);
    }

    private class ObservationListEnumerator : System.Collections.IEnumerator
    {
        public ObservationListEnumerator(ObservationList list)
        {
            m_list = list;
        }

        public object Current
        {
            get
            {
                // Before the first MoveNext, or after Reset, Current throws; once MoveNext returns
                // false the position stays on the last record, so Current still returns it.
                if (m_position != -1)
                {
                    return m_list[m_position];
                }

                throw new System.InvalidOperationException();
            }
        }

        public bool MoveNext()
        {
            if (m_position < m_list.Count - 1)
            {
                m_position++;
                return true;
            }

            return false;
        }

        public void Reset()
        {
            m_position = -1;
        }

        private readonly ObservationList m_list;

        private int m_position = -1;
    }
}
