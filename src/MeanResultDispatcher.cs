/*
 * Sends a mean result to the residual computation registered for its exact runtime type. The
 * static constructor fills the table once, and Dispatch calls the matching writer with the reducer
 * and the result.
 */
using System.Collections;
using Brimeto.Vce.Data.Results.ComputationEngine;
using Brimeto.SCS900.Data.VclData;

internal class MeanResultDispatcher
{
    private static System.Collections.Hashtable handlers;
    static MeanResultDispatcher ()
    {
        handlers = new System.Collections.Hashtable ();
        handlers [typeof (GPSVectorMean)] = new MeanResultWriter (MeanComputations.ComputeVectorMeanResiduals);
        handlers [typeof (ReducedTSObservation)] = new MeanResultWriter (MeanComputations.ComputeMtaResiduals);
    }
    public static void Dispatch (BacksightReducer reducer, IMeanResult result)
    {
        // The lookup uses GetType, so subclasses of a registered type, like any unregistered type,
        // are silently ignored.
        if( !handlers.ContainsKey (result. GetType ()))
            return;
        ((MeanResultWriter) handlers [result. GetType ()]) (reducer, result);
    }
    public delegate void MeanResultWriter (BacksightReducer p, IMeanResult m);
}
