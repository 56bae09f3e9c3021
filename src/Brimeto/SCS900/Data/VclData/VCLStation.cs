namespace Brimeto.SCS900.Data.VclData
{
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.Vce.Alignment.Parameters;

    /// <summary>
    /// Concrete implementation of <c>IVCLStation</c>
    /// </summary>
    public class VCLStation : IVCLStation
    {        
        /// <summary>
        /// Local variable to hold an instance of a Station object
        /// </summary>        
        private readonly Station myStation;

        #region Constructors/Destructors

        /// <summary>
        /// Constructor for setting station value the segment contains the station value
        /// </summary>
        /// <param name="lengthOnAlignment">length on Alignment</param>        
        /// <LastReviewDate>
        /// 12/05/2007
        /// </LastReviewDate>
        public VCLStation(double lengthOnAlignment)
        {
            this.myStation = new Station(lengthOnAlignment);
        }

        /// <summary>
        /// Constructor for setting segment station and segment index values
        /// </summary>
        /// <param name="segmentStation">station value on the passed segment index</param>
        /// <param name="segment">segment index on which Station falls</param>
        /// <LastReviewDate>
        /// 09/08/2008
        /// </LastReviewDate>
        public VCLStation(double segmentStation, int segment)
        {
            this.myStation = new Station(segmentStation, segment);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the underlying Station object
        /// </summary>
        public Station TheStation
        {
            get
            {
                return this.myStation;
            }
        }

        /// <summary>
        /// Gets StationValue is undefined
        /// </summary>        
        /// <LastReviewDate>
        /// 09/08/2008
        /// </LastReviewDate>
        public bool IsUndefined
        {
            get
            {
                return this.myStation.IsUndefined;
            }
        }

        /// <summary>
        /// Gets actual StationValue of a station
        /// </summary>        
        /// <LastReviewDate>
        /// 09/08/2008
        /// </LastReviewDate>
        public double Value
        {
            get
            {
                return this.myStation.Value;
            }
        }

        /// <summary>
        /// Gets ActualZone of the station
        /// </summary>        
        /// <LastReviewDate>
        /// 09/08/2008
        /// </LastReviewDate>
        public int Zone
        {
            get
            {
                return this.myStation.Zone;
            }
        }

        /// <summary>
        /// Gets Display(UI displayed) Zone of the Station
        /// </summary>        
        /// <LastReviewDate>
        /// 09/08/2008
        /// </LastReviewDate>
        public int UserZone
        {
            get
            {
                return this.myStation.UserZone;
            }
        }

        #endregion
    }
}
