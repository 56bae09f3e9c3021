using System;
using System.Collections.Generic;

using Brimeto.Vce.Coordinates;

/// <summary>
/// Groups photo stations that share observed points.
/// </summary>
internal class StationGroup
{
	public List<StationRecord> Stations;

	public StationGroup (StationRecord station)
	{
		Stations = new List<StationRecord> ();
		Stations.Add (station);
	}

	// adds the station when it sees a point that a station of this group sees too
	public bool TryAddStation (StationRecord station)
	{
		foreach (Point pt in station.Points)
		{
			foreach (StationRecord member in Stations)
			{
				if (member.Points.Contains (pt))
				{
					Stations.Add (station);
					return true;
				}
			}
		}
		return false;
	}

	internal static List<StationGroup> GroupByPoints (Dictionary<uint, StationRecord> knownstations)
	{
		List<StationGroup> groups = new List<StationGroup> ();
		if (knownstations.Count < 2)
			return groups;

		StationRecord[] pending = new StationRecord[knownstations.Count];
		knownstations.Values.CopyTo (pending, 0);
		groups.Add (new StationGroup (pending[0]));
		pending[0] = null;

		bool started;
		do
		{
			bool added;
			do
			{
				added = false;
				for (int i = 0; i < pending.Length; i++)
				{
					StationRecord station = pending[i];
					if (station == null)
						continue;
					foreach (StationGroup group in groups)
					{
						if (group.TryAddStation (station))
						{
							added = true;
							pending[i] = null;
							break;
						}
					}
				}
			} while (added);

			// start a new group with the first station that is still left over
			started = false;
			for (int i = 0; i < pending.Length; i++)
			{
				if (pending[i] != null)
				{
					groups.Add (new StationGroup (pending[i]));
					pending[i] = null;
					started = true;
					break;
				}
			}
		} while (started);

		return groups;
	}
}
