/*
 * Holds one fixed-width slot of a text record, defined by a start offset, a width and a kind.
 * Parse decodes that slice from a ByteBuffer, trims it and converts it by kind into Content, using
 * the reader's file container settings so numeric results come out in metres, radians, pascals and
 * Celsius. Writing code instead assigns Content through Value, or shares a parent's layout through
 * the copying constructor. The typed getters check the kind before casting Content and throw
 * ValidationException on a mismatch.
 */
using System;
using System.Globalization;
using Brimeto.Vce.Data.DC;


// A fixed-width field of a text record.

internal class Field
{
    /// <summary>
    /// Raw slice from the last Parse, trimmed during conversion; empty until Parse runs.
    /// </summary>
    private string valEd = string.Empty;
    /// <summary>
    /// Each factor is units per pascal, so readings are divided by it: 1013.25 millibars / 0.01
    /// gives 101325 Pa.
    /// </summary>
    private const double millibarsPerPascal = 0.01;
    private const double mmHgPerPascal = 0.0075;
    private const double inchesHgPerPascal = 0.0002952755925;
    private const double degreesToRadians = .017453292519943295;
    private readonly int start;
    protected readonly int Length;
    private readonly FieldKind vaType;
    /// <summary>
    /// Boxed by kind after Parse: a double (NaN when blank) for numeric kinds, a string for Text
    /// and Character, and a uint or int for Unsigned and Integer (null when blank); otherwise it
    /// holds whatever object Value or the copying constructor assigned.
    /// </summary>
    protected object Content;
    private FileReader fileReader;
    private FileWriter fileWriter;

    public enum FieldKind
    {
        Character,
        Angle,
        Latitude,
        Longitude,
        Length,
        Text,
        Real,
        Unsigned,
        Pressure,
        Temperature,
        Integer,
    }

    public Field(FieldKind type, int start, int length)
    {
        this.start = start;
        this.Length = length;
        this.fileReader = null;
        vaType = type;
    }

    /// <summary>
    /// Copies only the parent's layout and kind; the data source becomes Content directly, with
    /// none of the conversion Parse applies.
    /// </summary>
    public Field(Field parent, FileWriter fileWriter, Object dataSource)
    {
        this.start = parent.start;
        this.Length = parent.Length;
        vaType = parent.vaType;
        this.fileWriter = fileWriter;
        Content = dataSource;
        this.fileReader = null;
    }


    /// <summary>
    /// Other than in derived constructors, this function should be the only place where 
    /// strings from the file are read and converted into doubles.
    /// </summary>
    /// <param name="record"></param>
    public void Parse(ByteBuffer record, FileReader fileReader)
    {
        // Decodes the slice given by start and Length; trimming and conversion follow in
        // runData_TypeHandling, which also keeps the reader for its unit settings.
        valEd = record.DecodeRange(start, Length);

        runData_TypeHandling(fileReader);
        return;
    }

    #region Record entry support
    // Some convenience functions
    internal string Text
    {
        get { return valEd; }
    }


    public double AsDouble
    {
        get
        {
            switch (vaType)
            {
                case Field.FieldKind.Real:
                case Field.FieldKind.Angle:
                case Field.FieldKind.Length:
                case Field.FieldKind.Latitude:
                case Field.FieldKind.Longitude:
                case Field.FieldKind.Pressure:
                case Field.FieldKind.Temperature:
                    // Unboxing needs a boxed double: null Content throws NullReferenceException,
                    // and any other boxed type throws InvalidCastException.
                    return (double)Content;
                default:
                    throw new ValidationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.valueAsDouble.000000"));
            }
        }
    }


    public string AsString
    {
        get
        {
            // The cast throws InvalidCastException if Value stored a non-string in a Text field.
            if (vaType == Field.FieldKind.Text) return (string)Content;
            throw new ValidationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.valueAsString.000000"));
        }
    }


    public int AsIntOrMinusOne
    {
        get
        {
            switch (vaType)
            {
                case Field.FieldKind.Unsigned:
                    // Goes through ToString so that both the uint from Parse and an int assigned
                    // through Value convert; blank fields, stored as null, fall through to -1.
                    if (Content != null)
                        return System.Convert.ToInt32(Content.ToString());
                    break;
                default:
                    throw new ValidationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.valueAsPointID.000000"));
            }
            return -1;
        }
    }


    public int AsIntOrZero
    {
        get
        {
            switch (vaType)
            {
                case Field.FieldKind.Integer:
                    // Same pattern for Integer fields, with null giving 0 instead of -1.
                    if (Content != null)
                        return System.Convert.ToInt32(Content.ToString());
                    break;
                default:
                    throw new ValidationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.valueAsCount.000000"));
            }
            return 0;
        }
    }


    /// <summary>
    /// Returns the first character of a string value object as an int.
    /// </summary>
    public int FirstDigit
    {
        get
        {
            switch (vaType)
            {
                case Field.FieldKind.Character:
                    // Digit arithmetic on the first char: "3" gives 51 - 48 = 3, and a non-digit
                    // gives its code minus 48, so 'A' gives 17; an empty string returns -1.
                    if ((string)Content != string.Empty)
                        return System.Convert.ToInt32(((string)Content)[0]) - System.Convert.ToInt32('0');
                    break;
                default:
                    throw new ValidationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.valueAsFlag.000000"));
            }
            return -1;
        }
    }


    public FieldKind Kind
    {
        get { return vaType; }
    }


    /// <summary>
    /// Setter for the generic object type.
    /// </summary>
    public object Value
    {
        // The enum is unboxed to int, so its underlying type must be int; an enum value of 2 is
        // stored as the string "2", which FirstDigit decodes back to 2.
        set
        {
            // Enum values of character fields are represented as digit chars in the file.
            if (vaType == Field.FieldKind.Character && value is Enum)
                Content = CharFromIntForEnum((int)value);
            else Content = value;
        }
    }
    #endregion
    #region Protected helpers

    /// <summary>
    /// Suppress ToString() since it assumes a string type.
    /// </summary>
    public override string ToString()
    {
        // Throwing here makes string concatenation or formatting of a Field fail loudly instead of
        // yielding a type name; callers use AsString or Text instead.
        throw new System.InvalidOperationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.ToString.000000"));
    }


    public string WriteTo(FileWriter file_writer)
    {
        // Only remembers the writer and returns a blank of the field width, such as five spaces
        // for a 5-wide field; Content does not appear in the result.
        this.fileWriter = file_writer;
        return this.vrRtn_empty_record_of_correct_len();
    }


    /// <summary>
    /// Helper that fails if the length of rLn does not match the field width.
    /// </summary>
    void vrFailDueToStringLength(string rLn)
    {
        if (rLn.Length != Length) throw new System.ApplicationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.vrFailDueToStringLength.000000"));
    }


    /// <summary>
    /// Returns a new record of the proper len, padded with spaces.
    /// </summary>
    string vrRtn_empty_record_of_correct_len()
    {
        string sNewRecord = string.Empty.PadRight(Length, ' ');
        vrFailDueToStringLength(sNewRecord);
        return sNewRecord;
    }


    #endregion
    #region Property and method access

    public int Index
    {
        get { return start; }
    }

    public int Width
    {
        get { return Length; }
    }


    private string CharFromIntForEnum(int Int)
    {
        int CharZero = System.Convert.ToInt32('0');
        // Adds the value to '0', so 0 to 9 map to '0' to '9'; no range check is made, so 10 gives
        // ':'.
        char digit = (char)(CharZero + Int);
        return digit.ToString();
    }


    #endregion

    private void runData_TypeHandling(FileReader _fileReader)
    {
        this.fileReader = _fileReader;
        // Every kind sees the trimmed text, so padding spaces never reach the converters and an
        // all-blank field takes each kind's empty case.
        valEd = valEd.Trim();

        if (vaType == Field.FieldKind.Text)
        {
            Content = valEd;
            return;
        }

        if (vaType == Field.FieldKind.Real)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            // Invariant culture fixes '.' as the decimal separator on any machine locale;
            // non-numeric text throws FormatException.
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            Content = parsedValue;
            return;
        }

        if (vaType == Field.FieldKind.Angle)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            // Converted to radians with the file's angular unit factor, then wrapped into one
            // revolution by Angular.SingleRevolution in its default mode.
            Content = parsedValue * fileReader.FileContainer.RadiansPerAngularUnit;
            Content = Brimeto.Vce.Units.Angular.SingleRevolution(default(Brimeto.Vce.Units.SingleRevolutionMode), (double)Content);
            return;
        }

        if (vaType == Field.FieldKind.Length)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            // Scaled to metres by the file's linear factor, so 10 with a factor of 0.3048 gives
            // 3.048.
            Content = parsedValue * fileReader.FileContainer.LinearToMetresFactor;
            return;
        }

        if (vaType == Field.FieldKind.Latitude)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            // The comparisons are negated so that a NaN parse result fails both tests and also
            // becomes NaN, like out-of-range values such as 91.
            if (!(parsedValue <= 90.0) || !(parsedValue >= -90.0))
            {
                Content = double.NaN;
                return;
            }
            Content = parsedValue * degreesToRadians;
            return;
        }

        if (vaType == Field.FieldKind.Longitude)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            // Same test with a ±180 bound: 200 becomes NaN, while -180 is kept and becomes -pi.
            if (!(parsedValue <= 180.0) || !(parsedValue >= -180.0))
            {
                Content = double.NaN;
                return;
            }
            Content = parsedValue * degreesToRadians;
            return;
        }

        if (vaType == Field.FieldKind.Character)
        {
            valEd = valEd.Trim();
            Content = valEd;
            return;
        }

        if (vaType == Field.FieldKind.Unsigned)
        {
            if (valEd == string.Empty)
            {
                Content = null;
                return;
            }
            // Parses with the current culture; a negative value throws OverflowException because
            // the target type is unsigned.
            Content = System.Convert.ToUInt32(valEd);
            return;
        }

        if (vaType == Field.FieldKind.Pressure)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            // Display units are converted to pascals; an unlisted unit throws
            // ApplicationException, so a pressure field cannot be parsed without a supported
            // setting.
            switch (fileReader.FileContainer.PressureDisplay)
            {
                case UnitKind.InchesMercury:
                    parsedValue /= inchesHgPerPascal;
                    break;
                case UnitKind.Millibars:
                    parsedValue /= millibarsPerPascal;
                    break;
                case UnitKind.MillimetresMercury:
                    parsedValue /= mmHgPerPascal;
                    break;
                default:
                    throw new System.ApplicationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.runData_TypeHandling.000000"));
            }
            Content = parsedValue;
            return;
        }

        if (vaType == Field.FieldKind.Temperature)
        {
            if (valEd == string.Empty)
            {
                Content = double.NaN;
                return;
            }
            double parsedValue = System.Convert.ToDouble(valEd, System.Globalization.NumberFormatInfo.InvariantInfo);
            switch (fileReader.FileContainer.TemperatureDisplay)
            {
                case ScaleKind.Fahrenheit:
                    // Fahrenheit to Celsius: 212 gives (212 - 32) * 5 / 9 = 100.
                    parsedValue = (parsedValue - 32.0) * 5.0 / 9.0;
                    break;

                // No conversion needed for this scale.
                case ScaleKind.Celsius:
                    break;
                default:
                    throw new System.ApplicationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.runData_TypeHandling.000000"));
            }
            Content = parsedValue;
            return;
        }

        if (vaType == Field.FieldKind.Integer)
        {
            if (valEd == string.Empty)
            {
                Content = null;
                return;
            }
            // Also parses with the current culture; a blank field stays null, so AsIntOrZero
            // returns 0.
            Content = System.Convert.ToInt32(valEd);
            return;
        }

        // Every declared kind returns earlier, so this throws only for a FieldKind value cast from
        // an integer outside the enum.
        throw new ValidationException(Brimeto.SCS900.Resources.Strings.LocalizedString("ar.runData_TypeHandling.000002"));
    }
}
