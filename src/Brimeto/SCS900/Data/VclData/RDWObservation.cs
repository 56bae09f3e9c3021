#region
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Coordinates.CoordinateSystemDefinition;
using Brimeto.Vce.Core;
using Brimeto.Vce.Data.RawData;
using Brimeto.Vce.Data.Settings;
#endregion

namespace Brimeto.SCS900.Data.VclData
{
    /// <summary>
    /// The RD wrapper observation base class.
    /// </summary>
    public class RDWObservation
    {
        /// <summary>
        /// The m_gen obs.
        /// </summary>
        protected readonly RDGenericObs m_genObs;

        /// <summary>
        /// Represents the computation settings loaded with the current coordinate system and CoordinateSystem settings that you have defined
        /// </summary>
        protected readonly CompSettings m_compSettings;

        /// <summary>
        /// Represents the computation settings loaded with the current coordinate system and CoordinateSystem settings that you have defined
        /// </summary>
        protected readonly ComputationDefaultSettings m_computationDefaultSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="RDWObservation"/> class.
        /// </summary>
        /// <param name="genObs">
        /// The gen obs.
        /// </param>
        protected RDWObservation(RDGenericObs genObs)
        {
            this.m_genObs = genObs;
            this.m_computationDefaultSettings = null;
            this.m_compSettings = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RDWObservation"/> class.
        /// </summary>
        /// <param name="genObs">
        /// The gen obs.
        /// </param>
        /// <param name="compSettings">
        /// The comp settings.
        /// </param>
        /// <param name="computationDefaultSettings">
        /// The computation default settings.
        /// </param>
        protected RDWObservation(RDGenericObs genObs, CompSettings compSettings, ComputationDefaultSettings computationDefaultSettings)
        {
            this.m_genObs = genObs;
            this.m_compSettings = compSettings;
            this.m_computationDefaultSettings = computationDefaultSettings;
        }

        /// <summary>
        /// Gets the serial number of the wrapped observation.
        /// </summary>
        public uint SerialNumber => this.m_genObs.SerialNumber;
    }
}
