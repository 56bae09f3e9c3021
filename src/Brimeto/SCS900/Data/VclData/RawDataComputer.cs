/*
 * Answers computation requests for one generic raw observation at a time. The Solve and Compute
 * entry points first check that the request's key, station and target match the observation set
 * through GenericObs. Only then do they hand a one-item raw-data list to ComputationCache;
 * otherwise they return null. Mean and cached feature requests skip that check and go straight to
 * the process-state engine taken from the BacksightReducer. The reducer supplies the point cache,
 * settings and transformer used on every path, and GenericObs must be set before any Solve or
 * Compute call, since each one dereferences it.
 */
using System;
using System.Collections;
using Brimeto.Vce.Coordinates;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.Vce.Data.RawData;

namespace Brimeto.SCS900.Data.VclData
{
    class RawDataComputer : IComputationEngine
    {

        #region Locals

        /// <summary>
        /// The single observation that every Solve and Compute call tests against; it is set only
        /// through GenericObs and is null until then.
        /// </summary>
        private RDGenericObs _rdGO;

        private BacksightReducer _comp;
        
        /// <summary>
        /// Built once in the constructor from the reducer's settings and transformer, then passed
        /// into every ComputationCache call.
        /// </summary>
        private RDWrapper _rdWrapper;

        /// <summary>
        /// Engine that ComputeMean, GetMean and GetCachedCalculateFeatureObject forward to
        /// unchanged, with no key or point checks.
        /// </summary>
        private IComputationEngine _lfc;

        #endregion

        #region Constructor

        public RawDataComputer(BacksightReducer component)
        {
            if(component == null)
            {
                throw new ArgumentNullException(XorCharTransform.Transform("", 62301));
            }

            _comp = component;
            _rdWrapper = new RDWrapper(_comp.CompSettings, _comp.DefaultSettings, _comp.Transformer.ITransformer);
            _lfc = _comp.ProcessState;
        }
        #endregion

        #region Public Properties

        public RDGenericObs GenericObs
        {
            set { _rdGO = value; }
        }
        #endregion

        #region  Public methods

        public CompResult Solve(RawDataKey key, uint station, SurveyCoordinate slope, uint targ, SurveyCoordinate vh)
        {
            return Solve(key, station, slope, targ, vh, _rdGO);
        }
        
        public CompResult Solve(RawDataKey key, RDStationBase station, SurveyCoordinate slope, uint targ, SurveyCoordinate vh)
        {
            return Solve(key, station, slope, targ, vh, _rdGO);
        }
        
        /// <summary>
        /// Behaves exactly like the Solve overload with the same serial-number parameters.
        /// </summary>
        public CompResult Compute(RawDataKey key, uint station, SurveyCoordinate slope, uint targ, SurveyCoordinate vh)
        {
            return Solve(key, station, slope, targ, vh, _rdGO);
        }

        /// <summary>
        /// The only public path where the target is a station object; its point serial is looked up
        /// in the cache and compared to the observation's.
        /// </summary>
        public CompResult Compute(RawDataKey key, RDStationBase station, SurveyCoordinate slope, RDStationBase targ, SurveyCoordinate vh)
        {
            return Solve(key, station, slope, targ, vh, _rdGO);
        }

        public CompResult ComputeMean(RawDataKey key, uint station, SurveyCoordinate slope, uint targ, SurveyCoordinate vh)
        {
            return _lfc.ComputeMean(key, station, slope, targ, vh);
        }

        public CompResult GetMean(RawDataKey key, uint station, SurveyCoordinate slope, uint targ, SurveyCoordinate vh)
        {
            return _lfc.GetMean(key, station, slope, targ, vh);
        }

        public CompResult GetCachedCalculateFeatureObject(RawDataKey key, uint station, SurveyCoordinate slope, uint targ, SurveyCoordinate vh)
        {
            return _lfc.GetCachedCalculateFeatureObject(key, station, slope, targ, vh);
        }
        #endregion

        #region Private Methods

        #region Solve for intermediate targets
        private CompResult Solve(RawDataKey key, uint station, SurveyCoordinate slope,
                                 uint targ, SurveyCoordinate vh, RDGenericObs genObs)
        {
            // A request for any other key does not belong to this observation, so null signals
            // that nothing was computed.
            if (!key.Equals(genObs.RawDataKey)) return null;

            Point measurementStation = _comp.RawDataCache.FindPoint(genObs.Station);
            Point measurementTarget = _comp.RawDataCache.FindPoint(genObs);

            Point requestedStation;
            // The loop body returns at once, so this acts as a check. It returns null unless the
            // observation's station resolves to a point whose serial equals station; for example,
            // a request for station 12 against a found point with serial 14 returns null.
            while ((requestedStation = measurementStation) == null ||
                requestedStation.SerialNumber != station)
            {
                return null;
            }

            while ((requestedStation = measurementTarget) == null ||
                requestedStation.SerialNumber != targ)
            {
                return null;
            }

            // The observation goes in as the only raw-data entry, and a second, empty list is
            // passed alongside it.
            ArrayList rawData = new ArrayList();
            rawData.Add(genObs);

            return ComputationCache.InvokeComputation(key, _comp, _rdWrapper, station, slope, targ, vh, rawData, new ArrayList());
        }

        private CompResult Solve(RawDataKey key, RDStationBase station, SurveyCoordinate slope,
                                  uint targ, SurveyCoordinate vh, RDGenericObs genObs)
        {
            if (!key.Equals(genObs.RawDataKey)) return null;

            Point measurementStation = _comp.RawDataCache.FindPoint(station);
            Point measurementTarget = _comp.RawDataCache.FindPoint(genObs);

            if (measurementStation == null || measurementTarget == null) return null;

            // Both the requested target serial and the observation's own station must agree with
            // the cached points before any computation runs.
            if (measurementTarget.SerialNumber != targ ||
                _comp.RawDataCache.FindPoint(genObs.Station).SerialNumber != measurementStation.SerialNumber) return null;

            ArrayList rawData = new ArrayList();
            rawData.Add(genObs);

            // A new cache object is built on each call, keyed by the station and target serials,
            // instead of using the static InvokeComputation path.
            ComputationCache middleTargetSurShotMgr = new ComputationCache(station.SerialNumber, targ, _comp, _rdWrapper);

            return middleTargetSurShotMgr.ComputeForStation(key, station, slope, targ, vh, rawData);
        }

        private CompResult Solve(RawDataKey key, RDStationBase station, SurveyCoordinate slope,
                                  RDStationBase targ, SurveyCoordinate vh, RDGenericObs genObs)
        {
            if (!key.Equals(genObs.RawDataKey)) return null;

            Point measurementStation = _comp.RawDataCache.FindPoint(station);
            Point measurementTarget = _comp.RawDataCache.FindPoint(targ);

            if (measurementStation == null || measurementTarget == null) return null;

            // Here the observation's point is matched against the target station's point serial
            // rather than against a raw number.
            if (_comp.RawDataCache.FindPoint(genObs).SerialNumber != measurementTarget.SerialNumber ||
                _comp.RawDataCache.FindPoint(genObs.Station).SerialNumber != measurementStation.SerialNumber) return null;

            ArrayList rawData = new ArrayList();
            rawData.Add(genObs);

            ComputationCache middleTargetSurShotMgr = new ComputationCache(station.SerialNumber, targ.SerialNumber, _comp, _rdWrapper);

            // The target is passed by its serial, the same form the other ComputeForStation call
            // uses.
            return middleTargetSurShotMgr.ComputeForStation(key, station, slope, targ.SerialNumber, vh, rawData);
        }
        #endregion

        #endregion
    }
}
