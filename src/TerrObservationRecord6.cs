/*
 * Parses one fixed-width terrestrial observation record from a byte buffer into typed fields. It
 * then links the record to earlier records in the observation list: the nearest preceding indexed
 * header, the preceding status record, and the descriptor records between that header and this
 * one. A missing link marks the record invalid instead of rejecting it. Accepts therefore always
 * returns true, and the failure surfaces later in Handle as an error report message rather than an
 * import.
 */
using System;
using System.Collections;


using Brimeto.Vce.Data.DC;

[SupportedVersion( "C2", FileVersion.SCVer750 ), ImportTypeAttribute( ImportType.TerrObservations )]
internal class TerrObservationRecord6 : RecordBase, IItemHandler
{
  TerrObservationRecord9 _header;
  TerrStatusRecord _target;
  /// <summary>
  /// The first seven fields are consecutive 16-character slots at offsets 4, 20, 36, 52, 68, 84 and
  /// 100, followed by one character at 116. The value properties read them in that order.
  /// </summary>
  Field _expectedDistance = new Field( Field.FieldKind.Angle, 4, 16 );
  Field _observedDistance = new Field( Field.FieldKind.Length, 20, 16 );
  Field _vertAngle        = new Field( Field.FieldKind.Real, 36, 16 );
  Field _horAngle         = new Field( Field.FieldKind.Length, 52, 16 );
  Field _horOffset        = new Field( Field.FieldKind.Length, 68, 16 );
  Field _vertOffset       = new Field( Field.FieldKind.Length, 84, 16 );
  Field _slopeDistance    = new Field( Field.FieldKind.Length, 100, 16 );
  Field _temperature      = new Field( Field.FieldKind.Character, 116, 1 );
  IList _descriptors = new ArrayList();

  bool _isThisAValidFile = true;

  public TerrObservationRecord6(ByteBuffer buffer, Brimeto.Vce.Data.DC.FileReader reader)
  {
    recordType = 118;
    description = "";
    ReadFields(buffer, reader);
  }

  public override bool Accepts(ObservationFileReader node, ObservationList tag, int token)
  {
    int headerIndex;
    // headerIndex receives the header's position, which bounds the descriptor search below.
    _header = (TerrObservationRecord9)tag.FindPreviousIndexed(typeof(TerrObservationRecord9), token, out headerIndex);
    if (_header == null)
    {
      _isThisAValidFile = false;
    }

    _target = (TerrStatusRecord)tag.FindPrevious(typeof(TerrStatusRecord), token);
    if (_target == null)
    {
      _isThisAValidFile = false;
    }

    // Descriptors are only gathered when a header exists, because its index is the lower bound of
    // the search.
    if (_header != null)
    {
      _descriptors = tag.CollectPreviousMatches(typeof(TerrObservationsRecord), token, headerIndex, false);
      if (_descriptors.Count < 1)
      {
        _isThisAValidFile = false;
      }
    }
    return true;
  }

  public void Handle(DcImporter reader, int pass)
  {
    // Valid records go to ImportTraverse. Invalid ones, including those marked by Deactivate, add
    // an error report message and import nothing.
    if (_isThisAValidFile)
    {
      reader.ImportTraverse(this);
      return;
    }
    string ec = string.Empty;
    reader.Reader.AddReportMessage(Brimeto.Vce.Data.LogMessage.ReportMessageType.Error, ec, 0);
  }

  internal void Deactivate()
  {
    _isThisAValidFile = false;
  }

  public double FirstValue
  {
    get
    {
      return _expectedDistance.AsDouble;
    }
  }

  public double SecondValue
  {
    get
    {
      return _observedDistance.AsDouble;
    }
  }

  public double ThirdValue
  {
    get
    {
      return _vertAngle.AsDouble;
    }
  }

  public double FourthValue
  {
    get
    {
      return _horAngle.AsDouble;
    }
  }

  public double FifthValue
  {
    get
    {
      return _horOffset.AsDouble;
    }
  }

  public double SixthValue
  {
    get
    {
      return _vertOffset.AsDouble;
    }
  }

  public double SeventhValue
  {
    get
    {
      return _slopeDistance.AsDouble;
    }
  }

  public int StatusCode
  {
    get
    {
      // StatusCode is the first digit of the one-character field at offset 116.
      return _temperature.FirstDigit;
    }
  }

  public TerrObservationRecord9 Header
  {
    get
    {
      return _header;
    }
  }

  public TerrStatusRecord Trailer
  {
    get
    {
      return _target;
    }
  }

  public IList Observations
  {
    get
    {
      return _descriptors;
    }
  }
}
