namespace Brimeto.Vce.Data.DC
{
	using System;
	using System.Collections;
	using System.Globalization;
	using Brimeto.Geodetic.Math;
	using Brimeto.SCS900.Base.Units;
	using Brimeto.Vce.Coordinates;
	using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
	using Brimeto.Vce.Core.Components;
	using Brimeto.Vce.Core.Features.Decode;
	using Brimeto.Vce.Data.RawData;
	using Brimeto.Vce.Geometry;
	using Brimeto.Vce.GNSS;
	using Brimeto.Vce.Interfaces.SnapIn;
	using Brimeto.Vce.Units;

	//////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Holds the settings used to export the entities of a project to a data collector file.
	/// </summary>  
	public class FileWriter
	{
		/// <summary>
		/// The delegate used to report progress so that a progress bar can be updated.
		/// The value of p0 is a percentage and represents the progress made so far, thus it 
		/// have a value ranging from 0 - 100.
		/// </summary>
		public delegate void SetProgress( int p0 );

		//////////////////////////////////////////////////////////////////////////////
		#region delegates

		public SetProgress Progress
		{
			set
			{
				m_Progress = value;
			}
		}
		
		#region Chained Constructors

		/// <summary> This constructor takes 2 arguments. 
		/// </summary>
		public FileWriter( Project proj,
			string fileName ) :
			this( proj, fileName, OutputCoordinateTypes.GridNEE, FileVersion.SCVer1070, null )
		{
		}

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This constructor takes 3 arguments. 
		/// </summary>
		public FileWriter( Project proj,
			string fileName,
			OutputCoordinateTypes outPutSyst ) :
			this( proj, fileName, outPutSyst, FileVersion.SCVer1070, null )
		{
		}

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This constructor takes 4 arguments. 
		/// </summary>
		public FileWriter( Project proj,
			string fileName,
			OutputCoordinateTypes outPutSyst,
			ICollectionOfEntities collEntity ) :
			this( proj, fileName, outPutSyst, FileVersion.SCVer1070, collEntity )
		{
		}

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This constructor takes 4 arguments. 
		/// </summary>
		public FileWriter( Project proj,
			string fileName,
			OutputCoordinateTypes outPutSyst,
			FileVersion dcVersion ) :
			this( proj, fileName, outPutSyst, dcVersion, null )
		{
		}

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		public FileWriter( Project proj,
			string fileName,
			FileVersion dcVersion,
			ICollectionOfEntities collEntity ) :
			this( proj, fileName, OutputCoordinateTypes.GridNEE, dcVersion, collEntity )
		{
		}

		#endregion

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		#region Instance Constructors

		/// <summary> This constructor is called from all the other constructors and takes 5 arguments.
		/// </summary>
		public FileWriter( Project proj,
			string fileName,
			OutputCoordinateTypes outPutSyst,
			FileVersion dcVersion,
			ICollectionOfEntities collEntity )
		{
			this.m_Project = proj;
			this.m_CoordTypeForOutput = outPutSyst;
			this.m_Coordsystemdefinition = CSDContainer.ProvideCSDContainer( this.Project ).CSD;
			this.m_FileName = fileName;
			this.m_CollectionOfEntities = collEntity;
			this.m_DCVersion = dcVersion;
		} // FileWriter

		//////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// This constructor takes 3 parameters.
		/// </summary>
		/// <param name="proj">The Project that owns the entities.</param>
		/// <param name="fileName">The file to output to.</param>
		/// <param name="collEntity">The entities for which to output raw.</param>
		public FileWriter( Project proj,
			string fileName,
			ICollectionOfEntities collEntity ) :
			this( proj, fileName, OutputCoordinateTypes.GridNEE, FileVersion.SCVer1070, collEntity )
		{
		}

		#endregion

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		public void Write()
		{
		} // Write

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		public String GetExportPointID( Point pt )
		{
			if( pt.PointID.Length > 0 ) return pt.PointID;
			return "" + pt.SerialNumber;
		}

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#endregion

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region accessors

		public Project Project
		{
			get
			{
				return this.m_Project;
			}
		}
		
		//////////////////////////////////////////////////////////////////////////////

		public FileVersion TargetDCVersion
		{
			get
			{
				return m_DCVersion;
			}
		}

		//////////////////////////////////////////////////////////////////////////////

		public CSDefinition SourceCSD
		{
			get
			{
				return this.m_Coordsystemdefinition;
			}
		}

		//////////////////////////////////////////////////////////////////////////////

		public Brimeto.Vce.Interfaces.Units.LinearType DistanceUnit
		{
			get
			{
				return m_DistanceUnit;
			}
			set
			{
				m_DistanceUnit = value;
			}
		}

		#endregion;

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region variables

		/// <summary>
		/// An optional reference to a Progress delegate.
		/// </summary>
		private SetProgress m_Progress;

		/// <summary>
		/// The version written to the Data Collector File
		/// </summary>
		private readonly FileVersion m_DCVersion = FileVersion.SCVer1070;

		/// <summary>
		/// The project that owns the entities.
		/// </summary>
		private readonly Project m_Project;

		private readonly OutputCoordinateTypes m_CoordTypeForOutput = OutputCoordinateTypes.GridNEE;

		private ArrayList m_TN_Table = new ArrayList();

		private readonly string m_FileName;

		private readonly ICollectionOfEntities m_CollectionOfEntities;

		private Brimeto.Vce.Interfaces.Units.LinearType m_DistanceUnit = Brimeto.Vce.Interfaces.Units.LinearType.Feet;

		private ProjectUnitsRecord m_ObservationGNSSIonoDelayModel;

		private ArrayList m_LevelType;

		/// <summary>
		/// The CSDefinition of the coordinatesystem of the project
		/// </summary>
		private readonly CSDefinition m_Coordsystemdefinition;

		#endregion
	}

	//////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// class ByteBuffer holds the bytes of one line read from a file.
	/// </summary>
	//////////////////////////////////////////////////////////////////////////
	class ByteBuffer
	{   // class ByteBuffer
		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region constructor

		/// <summary> Initializes the ByteBuffer with an ArrayList of bytes.
		/// </summary>
		/// <param name="source">An object of type ArrayList.</param>
		protected ByteBuffer( System.Collections.ArrayList source )
		{    // ByteBuffer.ByteBuffer (constructor)
			m_HexBuffer = new Byte[ source.Count ];
			source.CopyTo( 0, m_HexBuffer, 0, source.Count );
		}   // ByteBuffer.ByteBuffer (constructor)

		#endregion

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region public methods

		/// <summary> This method returns a string representation of this object's buffer contents, beginning with character position
		/// startPos and containing through the length of the original string.
		/// PURPOSE: To return a string representation of the bytes stored in the receiver's buffer.
		/// Subsequent calls to this method will return strings of decreasing length, corresponding to the
		/// length of the buffer and the value of the startPos.
		/// IMPLEMENTATION COMMENTS:
		/// The method acts as a replacement to the String.SubString method.
		/// </summary>
		/// <param name="startPos">A Int32 corresponding to the index into the receiver's buffer from which to begin transforming
		/// the bytes.</param>
		/// <returns>An object of type System.String.</returns>
		public System.String SubstringFrom( System.Int32 startPos )
		{   // method ByteBuffer.SubstringFrom
			return DecodeRange( startPos, Length - startPos );
		}   // method ByteBuffer.SubstringFrom

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This method  returns a string representation of this object's buffer contents, beginning at character position
		/// startPos and containing through the length specified as the second parameter.
		/// </summary>
		public System.String DecodeRange( System.Int32 startPos, System.Int32 length )
		{   // method ByteBuffer.DecodeRange
			return encoding.GetString( m_HexBuffer, startPos, length );
		}   // method ByteBuffer.DecodeRange

		#endregion

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region properties

		/// <summary>
		/// PURPOSE: To return the number of bytes stored in the receiver's buffer.
		/// </summary>
		public System.Int32 Length
		{   // Length
			get
			{   // get
				return m_HexBuffer.Length;
			}   // get
		}   // Length

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This method cuts the buffer down to the given length.
		/// PURPOSE: To drop the bytes beyond newLength; a buffer that is not longer stays as it is.
		/// </summary> 
		public void Truncate( System.Int32 newLength )
		{   // method ByteBuffer.Truncate
			System.Int32 i;
			// Contains the byte array that represents the shortened buffer.
			Byte[] myTmpBytes;
			if( newLength >= Length )
			{   // if
				return;
			}   // if

			myTmpBytes = new Byte[ newLength ];
			for( i = 0; i < newLength; i++ )
			{   // for
				myTmpBytes[ i ] = m_HexBuffer[ i ];
			}   // for

			m_HexBuffer = myTmpBytes;
		}   // method ByteBuffer.Truncate

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This method stuffs whitespace onto the end of the buffer.
		/// PURPOSE: To pad the receiver with spaces up to newLength; a buffer that is not shorter stays as it is.
		/// </summary> 
		public void PadTo( System.Int32 newLength )
		{   // method ByteBuffer.PadTo
			if( newLength <= Length )
			{   // if
				return;
			}   // if

			Byte[] myTmpBytes = new Byte[ newLength ];

			for( int i = 0; i < Length; i++ )
			{   // for
				myTmpBytes[ i ] = m_HexBuffer[ i ];
			}   // for

			for( int i = Length; i < newLength; i++ )
			{   // for
				myTmpBytes[ i ] = System.Convert.ToByte( ' ' );
			}   // for

			m_HexBuffer = myTmpBytes;
		}   // method ByteBuffer.PadTo

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////

		/// <summary> This method returns the whole buffer as a string.
		/// </summary>
		public override System.String ToString( )
		{   // method ByteBuffer.ToString
			return DecodeRange( 0, Length );
		}   // method ByteBuffer.ToString
		#endregion
		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region static methods

		/// <summary> This method reads one line from a file stream.
		/// IMPLEMENTATION COMMENTS:
		/// The steps by which this method reads a line are:
		/// 1> Check that the stream can be read.
		/// 2> Create a system ArrayList to hold bytes.
		/// 3> Read bytes until the end of the stream or a line feed.
		/// 4> Skip carriage returns.
		/// 5> Fail when the line grows beyond the maximum record length.
		/// 6> Return an object of type ByteBuffer, created from the ArrayList, or null when no byte was kept.
		/// </summary>
		/// <param name="stream">An object of type System.IO.FileStream, a reference to the stream from which to read.</param>
		/// <returns>An object of type ByteBuffer.</returns>
		public static ByteBuffer ReadLine( System.IO.FileStream stream )
		{   // method ByteBuffer.ReadLine
			int myBytesRead;
			// Reference to the stream from which to read.
			System.IO.Stream sourceStream = stream;
			// Contains the bytes of the line.
			System.Collections.ArrayList myTmpBytes = new System.Collections.ArrayList( );

			if( !sourceStream.CanRead )
			{   // if
				throw new System.ArgumentException( XorCharTransform.Transform("", 57892) );
			}   // if

			const int RecordMax = 500;

			while( ( myBytesRead = sourceStream.ReadByte( ) ) != -1 )
			{   // while
				if( myTmpBytes.Count > RecordMax )
				{   // if
					throw new WriteException( XorCharTransform.Transform("", 58457) );
				}   // if

				if( myBytesRead == 10 )
				{   // if
					break;
				}   // if

				if( myBytesRead != 13 )
				{   // if
					myTmpBytes.Add( System.Convert.ToByte( myBytesRead, System.Globalization.CultureInfo.InvariantCulture ) );
				}   // if
			} // while

			if( myTmpBytes.Count > 0 )
			{   // if
				return new ByteBuffer( myTmpBytes );
			}	// if
			else
			{   // else
				return null;
			}   // else
		}   // method ByteBuffer.ReadLine

		#endregion

		//////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////
		#region variables

		/// <summary>
		/// contains the current encoding.
		/// </summary>
		private static System.Text.Encoding encoding = System.Text.Encoding.GetEncoding( 0 );

		/// <summary>
		/// Contains the array of bytes constituting the buffer.
		/// </summary>
		private Byte[] m_HexBuffer;

		#endregion
		//////////////////////////////////////////////////////////////////////////////
	}   // class ByteBuffer
}
