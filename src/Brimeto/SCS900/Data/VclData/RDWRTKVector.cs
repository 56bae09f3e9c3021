using System;
using System.Xml;
using Brimeto.Geodetic.Math;
using static Brimeto.SCS900.Resources.Strings;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Settings;
using Brimeto.Vce.Interfaces.ItemTypes;
using Brimeto.Vce.Interfaces.Report;
using Brimeto.Vce.Interfaces.SnapIn;


namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Class for encapsulating an RTK Vector observed by a GNSS receiver
    /// </summary>
    public class RDWRTKVector : RDWObservation, IReportEntity
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new RDWRTKVector
        /// </summary>
        /// <param name="genObs">An RDGenericObs (must be an RTKVector)</param>
        /// <param name="transformer">transformer to handle the privately-stored ground-vector</param>
        /// <param name="compSettings">The computation Settings </param>
        /// <param name="computationDefaultSettings">The computation default settings</param>
        public RDWRTKVector(RDGenericObs genObs, ITransformer transformer, CompSettings compSettings, ComputationDefaultSettings computationDefaultSettings)
            : base(genObs, compSettings, computationDefaultSettings)
        {
            if (!(genObs is RTKVector))
                throw new ArgumentException();
            m_transformer = transformer;
        }

        #endregion

        #region Public Methods and Properties

        #region from Implements RDWObservation
        /// <summary>
        /// Variance-Covariance matrix in WGS84
        /// </summary>
        public SymmetricMatrix VarCovarMatrix_WGS84
        {
            get
            {
                return ((RTKVector)m_genObs).VarCovarMatrix;
            }
        }

        /// <summary>
        /// Return a default NEU VarCovar Matrix of the vector requested.
        /// Only returns USER locked or FIXED default errors because ROVER regions could return different wrong errors for RTK vectors.
        /// The length of the vector should be known beforehand. If the length is not known, 
        /// this property should not be used.
        /// </summary>
        public SymmetricMatrix Default_VarCovarMatrix_NEH
        {
            get
            {
                double vectorLength = double.NaN;
                double[] deltaGroundXYZ;
                bool exists = CalculatedGroundVector(out deltaGroundXYZ);
                if (exists)
                    vectorLength = new Vector(deltaGroundXYZ).Distance;

                if (double.IsNaN(vectorLength))
                {
                    if (OriginalGroundVector(out deltaGroundXYZ))
                    {
                        vectorLength = new Vector(deltaGroundXYZ).Distance;
                    }
                }

                if (double.IsNaN(vectorLength))
                    throw new ApplicationException(string.Format(LanguageResources.UnableToGenerateGroundXYZComponentsForMeasurement0ThisMakesItImpossibleToComputeDefaultErrorCovariance, m_genObs.SerialNumber));

                //This call to GetDefaultCovarianceNEU uses only USER locked or FIXED errors
                return m_computationDefaultSettings.GNSSDefaultErrors.GetDefaultCovarianceNEH(vectorLength);
            }
        }
        #endregion

        #region from Interface IReportEntity

        /// <summary>
        /// Verbose info
        /// </summary>
        /// <param name="reportNode"></param>
        /// <param name="context"></param>
        public void Write(IReportNode reportNode, IReportContext context)
        {
            IReportNode vectorNode = reportNode.CreateChildNode(ReportStrings.GNSSVector);
            vectorNode.AddAttribute(ReportStrings.Type, TypeName);
            vectorNode.AddAttribute(ReportStrings.SerialNo, m_genObs.SerialNumber);

            double[] deltaGroundXYZ;
            bool exists = CalculatedGroundVector(out deltaGroundXYZ);
            if (!exists)
            {
                Point fromCoordinate = null;
                Project proj = (Project)m_compSettings.GetSite();
                foreach (ISnapIn snapIn in proj.Concordance.GetIsObservedBy(m_genObs.Station.SerialNumber))
                {
                    if (!(snapIn is Point))
                        continue;
                    fromCoordinate = (Point)snapIn;
                    break;
                }
                if (fromCoordinate == null)
                    throw new ApplicationException(LanguageResources.RDVGroundMemoCannotFindAValidOriginCoordinate);

                if (!ComputeGroundVectorFreshly(fromCoordinate.GetPosition(CoordType.LLHITRF), true, out deltaGroundXYZ))
                    throw new ApplicationException(LanguageResources.RDVGroundMemoCannotCalculateGroundXYZComponentsFromLLH);
            }
            IReportNode groundNode = vectorNode.CreateChildNode(ReportStrings.Ground);
            groundNode.Add(ReportStrings.DeltaX, deltaGroundXYZ[0]);
            groundNode.Add(ReportStrings.DeltaY, deltaGroundXYZ[1]);
            groundNode.Add(ReportStrings.DeltaZ, deltaGroundXYZ[2]);

            double minErr, maxErr, minPPM, maxPPM, meanPPM;
            ((RTKVector)m_genObs).CalcStatistics(out minErr, out maxErr, out minPPM, out maxPPM, out meanPPM);

            IReportNode statisticsNode = vectorNode.CreateChildNode("Statistics");
            statisticsNode.Add(ReportStrings.ObsErrorMin, minErr);
            statisticsNode.Add(ReportStrings.ObsErrorMax, maxErr);
            statisticsNode.Add(ReportStrings.ObsPpmMin, minPPM);
            statisticsNode.Add(ReportStrings.ObsPpmMax, maxPPM);
            statisticsNode.Add(ReportStrings.ObsPpmMean, meanPPM);
        }
        #endregion

        #region Implements IReportEntity
        /// <summary>
        /// An XML Schema (not implemented)
        /// </summary>
        public System.Xml.XmlNode Schema
        {
            get { return null; }
        }

        /// <summary>
        /// The Type Name
        /// </summary>
        public string TypeName
        {
            get { return "Brimeto.SCS900.Design.QA.MeasureData.RDWRTKVector"; }
        }
        #endregion

        /// <summary>
        /// Recalculate the groundXYZ vector
        /// </summary>
        /// <param name="inCoord">coordinate corresponding to station</param>
        /// <param name="refSide">Is coordinate Reference side of baseline?</param>
        /// <param name="deltaGroundXYZ">output parameter</param>
        /// <returns></returns>
        public bool ComputeGroundVectorFreshly(ICoordinate inCoord, bool refSide, out double[] deltaGroundXYZ)
        {
            RTKVector vec = (RTKVector)m_genObs;
            switch (vec.RawVectorType)
            {
                case RTKVector.VectorType.ORIGINALLY_RECORDED://uncalculateable, as the coordinates of the base are unknown
                    {
                        deltaGroundXYZ = new double[] { double.NaN, double.NaN, double.NaN };
                        return true;
                    }
                case RTKVector.VectorType.CALCULATED_BY_NAIL_AND_VECTOR://perform calculation using the nailed second coordinate
                    {
                        if ((inCoord != null) && (inCoord.CoordSystem == CoordSystem.LOCAL) && (inCoord.HasHorizontal && inCoord.HasEllipsHeight))
                        {
                            vec.CalculateGroundVector(inCoord, refSide, out deltaGroundXYZ);
                            return !double.IsNaN(deltaGroundXYZ[0]);
                        }
                        deltaGroundXYZ = null;
                        return false;
                    }
                default:
                    {
                        deltaGroundXYZ = new double[] { double.NaN, double.NaN, double.NaN };
                        return false;
                    }
            }
        }
        #endregion

        #region Private member variables
        private ITransformer m_transformer;
        #endregion

        #region Private methods and properties

        #region Private Convenience Methods
        /// <summary>
        /// Retrieves a ground vector that was originally recorded
        /// </summary>
        /// <param name="d">an array of double</param>
        /// <returns></returns>
        private bool OriginalGroundVector(out double[] d)
        {
            d = new double[] { double.NaN, double.NaN, double.NaN };
            RTKVector rtk = m_genObs as RTKVector;
            if (rtk != null)
            {
                d = new double[] { rtk.DeltaX, rtk.DeltaY, rtk.DeltaZ };
            }
            return !double.IsNaN(d[0]);
        }

        /// <summary>
        /// Retrieves a successfully calculated ground vector
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private bool CalculatedGroundVector(out double[] d)
        {
            d = new double[] { double.NaN, double.NaN, double.NaN };
            RTKVector rtk = m_genObs as RTKVector;
            if (rtk != null)
            {
                d = new double[] { rtk.DeltaXGround, rtk.DeltaYGround, rtk.DeltaZGround };
            }
            return !double.IsNaN(d[0]);
        }
        #endregion
        #endregion
    }
}
