/*
 * Builds a Transformer from the project's coordinate-system and computation settings and routes
 * its transformation failures into events on a BacksightReducer. That reducer runs over filtered
 * raw data and a set of input coordinates. The parameterless ComputeProject gathers raw data and
 * input coordinates from the project's containers and runs the computation. It then registers the
 * reducer's results with the project's result block and throws if any transformation failed. The
 * three-argument overload either runs the reducer directly when there are no input coordinates, or
 * runs Process, optionally under a progress bar. TryComputeProject wraps the whole sequence in a
 * disposed engine and reports success as a bool.
 */
namespace Brimeto.SCS900.Data.VclData
{
	#region Namespace Imports

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Brimeto.Geodetic.Math;
	using Brimeto.Vce.Coordinates;
	using Brimeto.Vce.Core.Components;
	using Brimeto.Vce.Data;
	using Brimeto.Vce.Data.RawData;
	using Brimeto.Vce.Data.Results;
	using Brimeto.Vce.Data.Results.ComputationEngine;
	using Brimeto.Vce.Data.Settings;
	using Brimeto.Vce.Interfaces.ProgressBar;
	using Brimeto.Vce.Interfaces.Client;
	using Brimeto.Vce.Interfaces.SnapIn;
	using Brimeto.Vce.Data.GNSSData;
	using Brimeto.Vce.Data.COGO;

	#endregion

	/// <summary>
	/// The computation engine class.
	/// </summary>
	public class CompEngine : IDisposable, IComputePoints
	{
		#region Data Members

		internal const string DisplayName = "CompEngine";
		
		/// <summary>
		/// Static, so names registered by RegisterExtensionAssembly are shared by every CompEngine
		/// instance.
		/// </summary>
		private static List<string> extAssemblies = new List<string>();

		private Project project;

		/// <summary>
		/// Null until a computation creates it; OnTransformationFailed drops failures and Process
		/// refuses to run while this is set.
		/// </summary>
		private BacksightReducer compMod;

		private Transformer transformer;

		private IRawDataAccess rawDataAccess;
		/// <summary>
		/// These hold the arguments of the three-argument ComputeProject so that Process can reach
		/// them, because the progress bar callback passes only a progress bar control.
		/// </summary>
		private SortedList inputCoordinates;
		private CompResultBlockBase.ProcessData resultData;

		private IProgressBar progressBar;

		private string progressBarTitle;
		private string progressBarDescription;

        private IProgressBarControl internalProgressBar;

        #endregion
        
        /// <summary>
        /// Constructor for CompEngine
        /// </summary>
        /// <param name="project"></param>
        public CompEngine(Project project)
        {
            // A project is required because the transformer, settings and all containers used
            // later are obtained from it.
            if (project == null)
            {
                throw new ArgumentException();
            }

            this.project = project;

            CoordinateSystemDefinition.CSDContainer csdContainer = CoordinateSystemDefinition.CSDContainer.ProvideCSDContainer(this.project);
            CompSettings settings = CompSettings.ProvideSettingsObject(project);
            ComputationDefaultSettings computationDefaultSettings = ComputationDefaultSettings.ProvideObject(project);
            transformer = new Transformer(
                csdContainer.CSD,
                settings,
                computationDefaultSettings,
                csdContainer.DatumTransGlobal2GPS,
                csdContainer.TerrestrialAzimuthRotation,
                csdContainer.ApplySeaLevelReduction);
            // Routes transformer failures into reducer events via OnTransformationFailed;
            // Dispose(true) removes this subscription again.
            transformer.ITransformer.TransformationFailed += new CoordinateSystemDefinition.TransformationFailedHandler(OnTransformationFailed);
        }

        /// <summary>
        /// Destructor for CompEngine class
        /// </summary>
        ~CompEngine()
        {
            // Passes false, so the event subscription is detached only by an explicit Dispose
            // call, not by finalization.
            Dispose(false);
        }

        /// <summary>
        /// Gets internal progress bar
        /// </summary>
        internal IProgressBarControl ProgressBarControl
        {
			get 
			{
				return internalProgressBar;
			}
        }

		private ResultContainer ResultContainerClassic
		{
			get
			{
				// Looked up from the project on every access rather than cached.
				return ResultContainer.ProvideResultContainer(this.Project);
			}
		}

		/// <summary>
		/// Gets the computation module.
		/// </summary>
		private BacksightReducer ComputationModule
        {
            get
            {
                return compMod;
            }
        }

        /// <summary>
        /// Gets the project
        /// </summary>
        public Project Project
        {
            get
            {
                return project;
            }
        }

        /// <summary>
        /// Registers an extension assembly name.
        /// </summary>
        /// <param name="assemblyName"></param>
        public static void RegisterExtensionAssembly(string assemblyName)
        {
            // Duplicate names are ignored, so each name appears at most once in the shared list.
            if (!extAssemblies.Contains(assemblyName))
            {
                extAssemblies.Add(assemblyName);
            }
        }

        /// <summary>
        /// Set the progressbar property
        /// </summary>
        public IProgressBar IProgressBar
        {
			set
			{
				progressBar = value;
			}
        }

        /// <summary>
        /// Sets the IProgressBarControl to the underlying processing objects, typically used if
        /// the CompEngine is to be run inside a progress bar control.
        /// </summary>
        /// <param name="progressBarControl">The IProgressBarControl to use for processing.</param>
        public void SetProgressBarControl(
            IProgressBarControl progressBarControl, string progressBarTitle, string progressBarDescription)
        {
            // Title and description are stored here and applied to the control only when Process
            // runs.
            if (progressBarControl == null)
            {
                throw new ArgumentNullException();
            }

            this.internalProgressBar = progressBarControl;
            this.progressBarTitle = progressBarTitle;
            this.progressBarDescription = progressBarDescription;
        }

        /// <summary>
        /// Gets errors sorted by order of addition
        /// </summary>
        public SortedList SortedErrorsWarningsAndMessages
        {
            get
            {
            	// Before any computation there is no reducer, so an empty list is returned instead
            	// of failing.
            	if (this.ComputationModule != null)
            	{
	                return CompResultBlockBase.SortedErrorsWarningsAndMessages(
	                    this.ComputationModule.Events);
            	}
            	else
            	{
            		return new SortedList();
            	}
            }
        }

        internal string GetDefaultLabel(uint serialNumber)
        {
            // Returns an empty string for every serial number.
            return string.Empty;
        }

        internal IList GetSnapInsForPoint(uint serNr)
        {
            ArrayList snapIns = new ArrayList();
			Point pt = (Point)Project.Concordance.Lookup(serNr);
			// An unknown serial number yields an empty list.
			if (null == pt)
			{
				return snapIns;
			}
            foreach (ISnapIn coordEntity in CoordEntityBase.GetCoordEntities(this.Project, pt))
            {
                snapIns.Add(coordEntity);
            }
            return snapIns;
        }

		public void ComputeProject()
		{
			ComputeProject(false);
		}

		public void ComputeProject(bool intermediateComputation)
		{
			// A fresh process data object is created for each run and kept in the field as well as
			// passed on.
			this.resultData = CompResultBlockBase.CreateData();

            RawDataContainer rawData = RawDataContainer.ProvideRawDataContainer(Project);
			IRawDataAccess rawDataAccess = rawData.RawDataAccess;
			CompResultBlockBase.ProcessData resultData = this.resultData;
			SortedList inputCoords = CompEngine.CollectInputCoordinates(this.Project, rawData);
            this.ComputeProject(rawDataAccess, resultData, inputCoords);

            // Results are registered and processed only when the reducer produced any.
            if (this.ComputationModule != null && this.ComputationModule.ComputationResults != null)
            {
                CompResultBlock resultBlock = CompResultBlock.ProvideCompResultBlock(this.Project);
                resultBlock.Register(this.ComputationModule.ComputationResults);
                resultBlock.Process();
            }

            // This check runs after the results were registered, so a run with failed
            // transformations still publishes its results before throwing.
            if (this.ComputationModule.HasCoordinateTransformationFailure)
			{
				throw new CoordinateSystemDefinition.OutOfBoundsException();
			}
		}
				
        public void ComputeProject(
            IRawDataAccess rawDataAccess,
            CompResultBlockBase.ProcessData resultData,
            SortedList inputCoordinates)
        {
            // All three inputs are required; there is no fallback for a missing argument.
            if (rawDataAccess == null || resultData == null || inputCoordinates == null)
            {
                throw (new ArgumentNullException());
			}

			int instCount = inputCoordinates.Count;

            // With no input coordinates, the reducer is built and executed directly, without
            // progress bar, cancellation handling or the guard in Process. The stored fields are
            // left unchanged in this case.
            if (instCount == 0)
            {
                compMod = new BacksightReducer(
                    this.transformer,
                    this,
                    new FilteredRawDataAccess(rawDataAccess, new IRawDataFilter[] { new NotDisabledFilter(), new ObservationFilter() }),
                    inputCoordinates,
					TraverseContainer.ProvideTraverseContainer(Project),
                    resultData,
                    Project.Units
                    );

				// this is the main call for the computation process!
                compMod.ExecuteComputation();

                this.ResultContainerClassic.ProjectNeedsRecompute = false;
				return;
            }

            // Saved for Process, which runs either here or from inside the progress bar.
            this.rawDataAccess = rawDataAccess;
			this.inputCoordinates = inputCoordinates;
			this.resultData = resultData;
			// The cancellation flag is reset before each run and set again only when the user
			// cancels.
			ResultContainer.ProvideResultContainer(this.Project).SetLastComputationCancelledByUser(false);
			bool errorSignaled = false;
			
            try
            {
                // When an IProgressBar is set, it calls Process with its own control and returns
                // false on cancel. Otherwise Process runs directly with the control from
                // SetProgressBarControl, which may be null.
                if (this.progressBar != null)
                {
					// start progress bar
					if (!this.progressBar.RunWithProgressBar(
                        new ProgressBarProcessFunction(Process)))
                    {
						this.ResultContainerClassic.SetLastComputationCancelledByUser(true);
                        throw new ProgressBarCancelledException();
                    }
                }
                else
                {
                    Process(this.internalProgressBar);
                }
            }
			catch(ProgressBarCancelledException cexc)
			{
				// Only cancellation sets this, so the finally block clears ProjectNeedsRecompute
				// after success and after other exceptions, but not after a cancel.
				errorSignaled = true;
				// Events gathered during the cancelled run are reset.
				this.ComputationModule.InitializeEvents();
				throw cexc;
			}
            catch (Exception exc)
            {
                // Other exceptions are recorded as events on the reducer before being rethrown.
                this.ComputationModule.AddEvent(new ExceptionThrownEvent(exc));
                throw exc;
            }
			finally
			{
				if (!errorSignaled) 
				{
					this.ResultContainerClassic.ProjectNeedsRecompute = false;
				}
			}
        }

		/// <summary>
		/// The stored arguments must be set before this runs; the guard below makes a second call
		/// on the same engine throw.
		/// </summary>
		private void Process(IProgressBarControl progressBarControl)
		{
			if (compMod != null)
			{
				throw new InvalidOperationException("computation already done");
			}
			
			// Replaces any control set through SetProgressBarControl with the one the caller
			// supplies.
			this.internalProgressBar = progressBarControl;

			if (this.internalProgressBar != null)
			{
				this.internalProgressBar.Title = this.progressBarTitle;
				this.internalProgressBar.Description = this.progressBarDescription;
			}
			
			TraverseContainer traverseContainer = TraverseContainer.ProvideTraverseContainer(this.Project);
			
			// Same two filters as the zero-input path of ComputeProject.
			IRawDataFilter[] rawDataFilter = new IRawDataFilter[2];
		    rawDataFilter[0] = new NotDisabledFilter();
		    rawDataFilter[1] = new ObservationFilter();
			
            compMod = new BacksightReducer(this.transformer, this, new FilteredRawDataAccess(this.rawDataAccess, rawDataFilter),
                inputCoordinates, traverseContainer, this.resultData, this.Project.Units);

            // RunComputation is called first, then Run with the project.
            compMod.RunComputation();
            compMod.Run(this.Project);
		}

		/// <summary>
		/// Gathers serial numbers requested by stations and trajectories, then keeps each point
		/// with more than one coordinate, with connected observations, or with exactly one
		/// coordinate and a request. For example, a point with one coordinate and no connected
		/// observations is kept only if a requesting station or trajectory refers to it. A point
		/// with no coordinates is kept only through connected observations. Entries are keyed by
		/// serial number.
		/// </summary>
		internal static SortedList CollectInputCoordinates (Project proj, RawDataContainer rawData)
		{
			IRawDataAccess rawDataAccess = rawData.RawDataAccess;

			List<uint> requestedSerNrs = new List<uint>();
			SortedList InputCoordinates = new SortedList();
			foreach (RawDataBlock block in rawData.RawDataBlocks)
			{
				foreach (RDStationBase station in block.Stations)
				{
		            // Stations that do not implement IRequestComputeStation, or do not request a
		            // compute, add nothing.
		            if (!(station is IRequestComputeStation))
		            {
		                continue;
		            }

		            if (!((IRequestComputeStation)station).RequestCompute)
		            {
		                continue;
		            }

		            Point stationPoint = rawDataAccess.FindPoint((IPointIDProvider)station);
		            // Duplicates may enter this list; it is only used with Contains, so they have
		            // no effect.
		            requestedSerNrs.Add(stationPoint.SerialNumber);
		        }
		    }

            foreach (Trajectory trajectory in proj.GetMemberContainer(MandatoryContainers.GemTrajectoryContainer).OfType<Trajectory>())
            {
                // The first point of every trajectory in the project's trajectory container counts
                // as requested.
                requestedSerNrs.Add(trajectory.Point1.SerialNumber);
            }

		    foreach (Point pt in Brimeto.Vce.Coordinates.PointCollection.ProvidePointCollection(proj))
		    {
		        int numberOfCoordinates = pt.NumberOfCoordinates;
		        if (numberOfCoordinates > 1)
		        {
		            InputCoordinates[pt.SerialNumber] = pt.Coordinates;
		            continue;
		        }
		        if (rawData.Dependencies.HasConnectedObs(pt.SerialNumber))
		        {
		            InputCoordinates[pt.SerialNumber] = pt.Coordinates;
		            continue;
		        }
		        if (numberOfCoordinates == 1 && requestedSerNrs.Contains(pt.SerialNumber))
		        {
		            InputCoordinates[pt.SerialNumber] = pt.Coordinates;
		        }
		    }

		    return InputCoordinates;
		}
		
		/// <summary>
		/// Searches the project's points for a coordinate equal to the failed input: same
		/// coordinate system and component types, and every component value equal to 12 significant
		/// digits. The first match supplies serial number and point ID for a point-specific event;
		/// otherwise a generic failure event is added.
		/// </summary>
		private void OnTransformationFailed(object sender, CoordinateSystemDefinition.TransfromationFailedEventArgs e)
		{
			uint pointSerNr = ((uint)0);
			string pointID = "";

			if (e.InCoordinate != null)
			{
				// Try to get point id
				foreach (Point pt in Brimeto.Vce.Coordinates.PointCollection.ProvidePointCollection(Project))
				{
					// go through the known coordinate types of this
					//  point and find the one that matches the failed transformation.
					foreach (ICoordinate coordinate in pt.Coordinates)
					{
						// Coordinates of another system or component set are skipped before any
						// values are compared.
						if (!Equals(new CoordType(coordinate.CoordSystem, coordinate.CoordComponentTypes),
						            new CoordType(e.InCoordinate.CoordSystem, e.InCoordinate.CoordComponentTypes)))
						{
							continue;
						}
							
						bool foundPoint = true;
						foreach (CoordComponentType type in coordinate.CoordComponentTypes)
						{
							Component coordComponent = coordinate.GetComponent(type);
							Component failedComponent = e.InCoordinate.GetComponent(type);
							// A mismatch only clears the flag and does not stop the loop, so all
							// values are still compared.
							for (int i = 0; i < coordComponent.Dimension; ++i)
							{
								if (!DoubleComparer.Equals(coordComponent[i], failedComponent[i],
								                           DoubleComparer.SignificantDigits.E12))
								{
									foundPoint = false;
								}
							}
						}
							
						if (!foundPoint)
						{
							continue;
						}
							
						pointSerNr = pt.SerialNumber;
						pointID = pt.PointID;
						// Stops at the first matching coordinate of this point; the check below
						// then stops the outer search.
						break;
					}
					
					// Zero marks not found, so a matching point with serial number 0 would not
					// stop the search and would be reported as a generic failure.
					if ((0) != pointSerNr)
					{
						break;
					}
				}
			}
			// Failures raised before a reducer exists are dropped, although the point search above
			// has already run.
			if (compMod == null)
			{
				return;
			}

			// Send the message!
			if ((0) != pointSerNr)
			{
				compMod.AddEvent(
					new CoordinateTransformationFailureOnPoint(e.Error, pointSerNr, pointID));
			}
			else
			{
				compMod.AddEvent(new CoordinateTransformationFailure(e.Error));
			}
        }

        public void Dispose()
        {
        	// Finalization is suppressed first, so the finalizer's Dispose(false) never runs after
        	// an explicit Dispose.
        	GC.SuppressFinalize(this);
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing)
                {
                    // A new delegate for the same method and target compares equal, so this
                    // removes the subscription made in the constructor.
                    transformer.ITransformer.TransformationFailed -= 
                        new CoordinateSystemDefinition.TransformationFailedHandler(OnTransformationFailed);
                }
            }
        }

        /// <summary>
        /// Returns false for a null project and for the two caught exception types, the second of
        /// which ComputeProject throws after transformation failures. Any other exception
        /// propagates, and the engine is disposed in every case.
        /// </summary>
        internal static bool TryComputeProject(Project project, bool intermediateComputation)
   		{
 			if (project == null)
			{
				return false;
			}
			
			using (CompEngine compEngine = new CompEngine(project))
			{
				try
				{
		            compEngine.ComputeProject(intermediateComputation);
					return true;
				}
				catch (Brimeto.Geodetic.Reductions.MeanProjectHeightNeededException)
				{
				}
				catch (Brimeto.Vce.Coordinates.CoordinateSystemDefinition.OutOfBoundsException)
				{
				}
			}
			return false;
		}

        /// <summary>
        /// Returns a delegate that can be invoked to compute the project.
        /// </summary>
        /// <returns></returns>
        public static ComputePointsDelegate GetComputePointsDelegate()
        {
            // TryComputeProject has the signature the delegate expects, taking a project and a
            // bool and returning a bool.
            return new ComputePointsDelegate(TryComputeProject);
        }
	}
}
