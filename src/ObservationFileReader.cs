/// <summary>
/// Wraps a file reader and checks every processed record through its Accepts method against the
/// reader's entity store, throwing ReadException on the first refusal.
/// </summary>
internal class ObservationFileReader : RecordProcessor
{
  public ObservationFileReader(Brimeto.Vce.Data.DC.FileReader reader) : base(reader)
  {
    RecordProcessed += new RecordHandler(OnRecordProcessed);
    progressId = 2;
  }

  private void OnRecordProcessed(RecordBase record, int index)
  {
    if (!record.Accepts(this, Reader.EntityStore, index))
    {
      throw new ReadException("");
    }
  }
}
