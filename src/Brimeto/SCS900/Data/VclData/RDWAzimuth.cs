using System;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Interfaces.ItemTypes;
using Brimeto.Vce.Units;

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// Class for Encapsulating the Azimuth observation. 
    /// </summary>
    public class RDWAzimuth : RDWObservation
    {
        #region Constructors

        /// <summary>
        /// Instantiator
        /// </summary>
        /// <param name="genObs">An RDGenericObs (must be an RDAzimuth)</param>
        /// <param name="transformer">transformer to handle the privately-stored ground-vector</param>
        public RDWAzimuth(RDGenericObs genObs, ITransformer transformer)
            : base(genObs)
        {
            if (!(genObs is RDAzimuth))
                throw new ArgumentException();
            m_transformer = transformer;
        }
        #endregion

        #region Public Methods and Properties

        private RDAzimuth AzimuthObservation
        {
            get { return (RDAzimuth)m_genObs; }
        }

        /// <summary>
        /// Angle between the X axis of a grid and the vector from the origin to the destination. 
        /// </summary>
        public double GetAzimuth(out Brimeto.Vce.Data.RawData.AzimuthType azimuthType)
        {
            azimuthType = AzimuthObservation.AzimuthType;
            return AzimuthObservation.Azimuth;
        }

        /// <summary>
        /// Returns the azimuth on the grid
        /// </summary>
        /// <param name="cFrom"></param>
        /// <param name="cTo"></param>
        /// <returns></returns>
        public double GetGridAzimuth(ICoordinate cFrom, ICoordinate cTo)
        {
            Brimeto.Vce.Data.RawData.AzimuthType azType;
            double az = GetAzimuth(out azType);
            if (double.IsNaN(az))
                return double.NaN;

            switch (azType)
            {
                case Brimeto.Vce.Data.RawData.AzimuthType.GRID:
                    {
                        return az;
                    }
                default:
                    return double.NaN;
                case Brimeto.Vce.Data.RawData.AzimuthType.LOCAL:
                    if (cFrom == null || cTo == null)
                        return double.NaN;
                    break;
            }

            if (!m_transformer.ConvertAzimuth(az, Brimeto.Vce.Coordinates.CoordinateSystemDefinition.AzimuthType.MAP, out az, Brimeto.Vce.Coordinates.CoordinateSystemDefinition.AzimuthType.GRID, cFrom, cTo))
                return double.NaN;

            return az;
        }

        /// <summary>
        /// Standard error of the azimuth
        /// </summary>
        public double StdErrorAzimuth
        {
            get { return AzimuthObservation.AzimuthStdDev; }
        }
        #endregion

        #region private member variables
        #region private member variables
        protected ITransformer m_transformer;
        #endregion
        #endregion
    }
}
