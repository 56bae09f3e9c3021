/*
 * Walks the reader's EntityStore once. It raises Started, then RecordProcessed for each entry with
 * its index, then Finished, while reporting percentage progress under progressId. Entries that
 * implement ICurrentRecord are indexed by their concrete type, each base type below RecordBase and
 * every interface they implement. A later record of the same type replaces an earlier one, so
 * FindRecord returns the latest.
 */
using System;
using System.Collections;

using Brimeto.Vce.Data.DC;
using Brimeto.Vce.Data.DC.Records;

internal abstract class RecordProcessor
{
    protected delegate void StartedHandler();
    protected delegate void RecordHandler(RecordBase rec, Int32 index);
    protected delegate void FinishedHandler();

    protected event StartedHandler Started;
    protected event RecordHandler RecordProcessed;
    protected event FinishedHandler Finished;

    private readonly FileReader _reader;
    private Hashtable _RecordLookup = new Hashtable();

    protected Int32 progressId;

    public RecordProcessor(FileReader reader)
    {
        _reader = reader;
    }

    public FileReader  Reader
    {
        get { return _reader; }
    }

    public void ProcessRecords()
    {
        int i = 0;

        if (Started != null)
        {
            Started();
        }

        int count = Reader.EntityStore.Count;
        while (i < Reader.EntityStore.Count)
        {
            // The percentage uses the count read before the loop, so entry 5 of 20 gives 25. An
            // empty store never enters the loop, so no division by zero occurs.
            Reader.ReportProgress(progressId, (int)((double)i / ((double)count) * 100d));

            ICurrentRecord newRec = Reader.EntityStore[i] as ICurrentRecord;
            if (newRec != null)
            {
                // Registration happens before RecordProcessed fires, so handlers can already find
                // the current record by its type.
                RegisterRecord(newRec);
            }

            if (RecordProcessed != null)
            {
                RecordProcessed(Reader.EntityStore[i], i);
            }

            i++;
        }

        if (Finished != null)
        {
            Finished();
        }
    }

    protected void RegisterRecord(ICurrentRecord rec)
    {
        RegisterBaseTypes(rec.GetType(), rec);

        Type[] recTypes = rec.GetType().GetInterfaces();
        int i = 0;
        while (i < recTypes.Length)
        {
            Type iType = recTypes[i];
            _RecordLookup[iType] = rec;
            i++;
        }
    }

    protected void RegisterBaseTypes(Type rType, ICurrentRecord rec)
    {
        if (rType == typeof(RecordBase))
        {
            return;
        }

        _RecordLookup[(object)rType] = rec;

        RegisterBaseTypes(rType.BaseType, rec);
    }

    public RecordBase GetRecord(Type rType)
    {
        RecordBase rec = FindRecord(rType);

        if (rec == null)
        {
            throw new ReadException("");
        }

        return rec;
    }

    public bool HasRecord(Type rType)
    {
        return ((FindRecord(rType) != null));
    }

    public RecordBase FindRecord(Type rType)
    {
        // A type that was never registered yields null, and GetRecord turns that into a
        // ReadException.
        return (RecordBase)_RecordLookup[(object)rType];
    }
}
