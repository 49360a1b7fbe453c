/*
 * Keeps a client's chart managers by chart ID in a dictionary guarded by a lock on it. Adding an
 * ID first removes and disposes any chart already stored under it. RemoveCharts copies the IDs
 * under the lock and removes them one by one, so the dictionary is never changed while it is being
 * iterated.
 */
using System;
using System.Collections.Generic;

namespace SelreVel.WebServer
{
    /// <summary>A client's charts, each by its chart ID with the ChartManager that sends its updates.</summary>
    public class ChartClient
    {
        private Dictionary<string, ChartManager> charts = new Dictionary<string, ChartManager>();

        public ChartManager GetChart(string chartID)
        {
            lock (this.charts)
            {
                ChartManager manager;
                return this.charts.TryGetValue(chartID, out manager) ? manager : null;
            }
        }

        public void AddChart(string chartID, ChartManager manager)
        {
            RemoveChart(chartID);
            lock (this.charts)
            {
                this.charts.Add(chartID, manager);
            }
        }

        public void RemoveChart(string chartID)
        {
            ChartManager manager;
            lock (this.charts)
            {
                if (!this.charts.TryGetValue(chartID, out manager))
                    return;
                this.charts.Remove(chartID);
            }
            // The chart is disposed after the lock is released, so other callers are not held up
            // while disposal runs.
            manager.Chart.Dispose();
        }

        public void RemoveCharts()
        {
            List<string> ids;
            lock (this.charts)
            {
                ids = new List<string>(this.charts.Keys);
            }
            foreach (string id in ids)
            {
                RemoveChart(id);
            }
        }
    }
}
