/*
 * Computes study results for every layer of a chart and builds each layer's NoNaN view: a time
 * array plus current, reference and change bar indexes after bars with no close value are dropped.
 * A full pass validates readiness, then either runs ProcessMultiLayers, which gathers NaN indexes
 * from the primary and non-primary caches and prunes them from every layer, or walks each layer's
 * expressions, aligning multi-expression layers through ApplyMergedCacheInLayer. The per-layer and
 * per-panel update paths recompute only what they need, prune the indexes already held in
 * chart.NaNIndexList, and pull non-primary layers onto the primary layer's positions.
 * chart.NaNIndexList is the shared state: the full pass clears it, ProcessMultiLayers refills it,
 * and layer updates add to it. Each StudyCache obtained through PrepareStudyCache is released once
 * its study groups have been calculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Charts.DataModels;
using SelreVel.Charts.Models;
using SelreVel.Charts.ViewModels;
using SelreVel.Studies;
using SQLiteEntity;
using SelreVel.Core.API;
using SelreVel.Core.API.TimeServices;
using SQLiteEntity.api.v1_2;
using SelreVel.Core.API.TSC;
using SelreVel.Charts;

namespace ELNODOR.ChartAdapter
{
	/// <summary>
	/// Overrides the base engine's cache preparation. For layers that are not tick or TNS, bar data
	/// comes from the local SQLite study cache, looked up by an RT key built from chart ID, layer,
	/// symbol and the primary layer's bar width.
	/// </summary>
	public class AMStudyCalcEngineTSE : AMStudyCalcEngineBase
	{
		#region Constructor and Functions
		public AMStudyCalcEngineTSE(AMChartManager _amChart, AMChartClient _amclient, Chart _chart)
			: base(_amChart, _amclient, _chart)
		{
		}

		/// <summary>
		/// Full-image entry point. It passes isFullImage as true, so every expression that is not
		/// tick or TNS reloads its DbStudyCache from the local database before merging.
		/// </summary>
		public override bool PrepareLayerCacheNoNaN(UpdateFlag flag)
		{
			return PrepareLayerCacheNoNaNFullImage(flag);
		}

		/// <summary>
		/// isFullImage is false only when a layer update falls back to this pass for a
		/// multi-expression layer. In that case an existing DbStudyCache is kept, because
		/// PrepareStudyCache reloads only when it is null. Returns false when validation or
		/// calculation fails, and true for an interval switch, which does no work.
		/// </summary>
		private bool PrepareLayerCacheNoNaNFullImage(UpdateFlag flag, bool isFullImage = true)
		{
			// Cleared before the SwitchInterval early return, so even a skipped interval switch
			// leaves no NaN indexes from an earlier image.
			chart.NaNIndexList.Clear();

			if (flag == UpdateFlag.SwitchInterval)
				return true;

			try
			{
				if (!ValidateDataIsReady())
					return false;

				int curBar = chart.Layers[chart.PrimaryLayerIndex].CurBar;
				int firstTickPrimaryLayer = -1;
				// GetCacheFirstTickPrimarylayer returns -1 for a tick or TNS primary layer or when
				// no non-NaN close exists. Either case falls through to the per-layer pass below.
				if (chart.IsMultipleLayerOrNaN)
					firstTickPrimaryLayer = GetCacheFirstTickPrimarylayer();

				if (chart.IsMultipleLayerOrNaN && firstTickPrimaryLayer != -1)
				{
					// ProcessMultiLayers logs its own exceptions and does not rethrow, so this
					// branch reports success whatever happens inside it.
					ProcessMultiLayers(firstTickPrimaryLayer, curBar);
					return true;
				}
				try
				{
					String chartid = this.amChart.ChartID;
					ChartLayerViewModel primaryLayer = chart.Layers[chart.PrimaryLayerIndex];
					int width = (int)primaryLayer.BarWidth.WidthType;
					int barWidth = primaryLayer.BarWidth.BarWidth;
					// The tick-or-TNS decision is read from the primary layer and applied to every
					// layer in this pass.
					bool bTickOrTNS = primaryLayer.IsTickOrTNS;
					for (int i = 0; i < chart.Layers.Count; i++)
					{
						var layer = chart.Layers[i];
						string rtKey = string.Empty;
						bool hasMultipleExp = layer.Expressions.Count > 1;
						// Filled only for multi-expression layers, in expression order, so each
						// cache can be matched back to its expression by position.
						List<StudyCache> mergedCaches = new List<StudyCache>(layer.Expressions.Count);
						foreach (var expression in layer.Expressions)
						{
							if (!bTickOrTNS)
							{
								// The RT key uses the loop position i as the layer number and
								// takes its width from the primary layer, not from this layer.
								rtKey = AMStudyCacheState.Instance.RTKey(chartid, i, expression.Instrument.Symbol, width, barWidth);
								if(isFullImage)
									expression.DbStudyCache = GetDbStudyCache(rtKey);
							}

							// Tick or TNS layers use the expression's own StudyCache. Other layers
							// merge the database cache with live bars up to layer.CurBar, and get
							// null when no DbStudyCache could be loaded.
							StudyCache studyCache = bTickOrTNS ?
                                PrepareStudyCache(expression.StudyCache) :
                                    PrepareStudyCache(expression, rtKey, layer.CurBar);
							// With several expressions, calculation waits until every cache has
							// been aligned onto one timeline. A null cache is collected here and
							// later rejected by ApplyMergedCacheInLayer.
							if (hasMultipleExp)
								mergedCaches.Add(studyCache);
							else
							{
								foreach (var group in expression.StudyGroups)
								{
									group.Calculate(studyCache);
								}

								// A single expression keeps its own timeline; nothing is pruned on
								// this path.
								layer.TimeArrayNoNaN = studyCache.TimeSeries;
								if (!bTickOrTNS &&
									studyCache.CloseSeries != null &&
									studyCache.CloseSeries.Count > 0)
								{
					                if (!layer.IsSpecialChartType)
					                {
					                    // IndexOf yields -1 when RTRefDateTime is not in the
					                    // series, and that -1 is stored as both current and
					                    // reference bar.
					                    layer.CurBarNoNaN = layer.RefBarNoNaN = studyCache.TimeSeries.IndexOf(expression.RTRefDateTime);
					                }
					                else
					                {
					                    // Special chart types need a valid position. When the
					                    // exact time is missing, the first later time is used; if
					                    // there is none, FirstOrDefault gives DateTime.MinValue
					                    // and the last close index is taken. Example: times [9:00,
					                    // 9:05, 9:15] with ref 9:10 gives index 2; with ref 9:20
					                    // it also gives Count-1 = 2.
					                    int curBarNanIndex = studyCache.TimeSeries.IndexOf(expression.RTRefDateTime);
					                    if (curBarNanIndex < 0)
					                    {
					                        DateTime nearestDateTimeNaN = studyCache.TimeSeries.Where(item => item > expression.RTRefDateTime).FirstOrDefault();
					                        if (nearestDateTimeNaN != DateTime.MinValue)
					                        {
					                            curBarNanIndex = studyCache.TimeSeries.IndexOf(nearestDateTimeNaN);
					                        }
					                        else
					                        {
					                            curBarNanIndex = studyCache.CloseSeries.Count - 1;
					                        }
					                    }

					                    layer.CurBarNoNaN = layer.RefBarNoNaN = curBarNanIndex;
					                }
								}
								else
								{
									// Tick or TNS data, or an empty close series, has nothing to
									// remap, so the NoNaN indexes equal the raw ones.
									layer.CurBarNoNaN = layer.CurBar;
									layer.RefBarNoNaN = layer.RefBar;
								}
                                studyCache.Release();
							}
						}

						// Merging, padding and study calculation for all of this layer's
						// expressions happen together once every cache is collected.
						if (hasMultipleExp)
						{
							ApplyMergedCacheInLayer(layer, mergedCaches);
						}

						// Layer updates are refused while any layer is still new, so clearing this
						// flag is what lets incremental updates run.
						layer.IsNewLayer = false;
						// Runs after ApplyMergedCacheInLayer too, so on the full pass the change
						// bar that method computed is replaced by 0.
						layer.ChgBarNoNaN = 0;
					}
				}
				catch (Exception ex)
				{
					// This inner catch covers the per-layer loop; the outer catch covers
					// validation and the multi-layer branch.
					AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "Cannot calculate study with non-first tick. Error:", ex.Message);
					return false;
				}

				return true;
			}

			catch (Exception err)
			{
				AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "PrepareLayerCacheNoNaN => error:", err.Message);
				return false;
			}
		}

        /// <summary>
        /// Aligns several expressions of one layer onto a single ascending timeline. It builds the
        /// union of their times, pads each cache with NaN bars at the times it lacks, trims
        /// trailing gaps, sets the layer's NoNaN indexes, and only then runs each expression's
        /// study groups.
        /// </summary>
        private void ApplyMergedCacheInLayer(ChartLayerViewModel layer, IList<StudyCache> mergedCaches)
        {
            // The caller collects one cache per expression, so a count mismatch or a null cache
            // means some data is missing. In that case nothing is calculated and the caches are
            // not released.
            if (mergedCaches.Count != layer.Expressions.Count ||
                mergedCaches.Contains((StudyCache)null))
            {
                AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "PrepareLayerCacheNoNaN: Merged cache(s) cannot match all symbol(s)!");
                return;
            }

            // Works on a copy, so inserting union entries does not alter the first cache's own
            // series.
            List<DateTime> tempList = new List<DateTime>(mergedCaches[0].TimeSeries);
            // A two-pointer merge that assumes both lists are ascending. Equal times are kept
            // once, and smaller new times are inserted in place. Example: [1,3,5] merged with
            // [2,3,6] becomes [1,2,3,5,6].
            for (int i = 1; i < mergedCaches.Count; i++)
            {
                int j = 0;
                int k = 0;
                var timeSeries = mergedCaches[i].TimeSeries;
                while (k < timeSeries.Count)
                {
                    // The union is exhausted, so every remaining time from this series is appended
                    // in order.
                    if (j == tempList.Count)
                    {
                        tempList.Insert(j++, timeSeries[k++]);
                        continue;
                    }

                    if (tempList[j] == timeSeries[k])
                    {
                        j++;
                        k++;
                        continue;
                    }

                    if (tempList[j] < timeSeries[k])
                    {
                        j++;
                        continue;
                    }

                    // The new time is smaller than tempList[j]; it is inserted before it, and j
                    // stays put so the inserted entry is compared next.
                    tempList.Insert(j, timeSeries[k++]);
                }
            }

            // Counts, per cache, the union positions past the cache's end that were left unpadded
            // because the layer has NoGaps set. The largest count decides how much of the tail is
            // trimmed.
            int localMaxGapsCount = 0;
            int localGapsCount;
            foreach (var mergedCache in mergedCaches)
            {
                localGapsCount = 0;
                for (int i = 0; i < tempList.Count; i++)
                {
                    // The comparison is by position: each padding insert shifts the cache so that
                    // position i lines up with tempList[i] again.
                    if (i < mergedCache.TimeSeries.Count &&
                        tempList[i] == mergedCache.TimeSeries[i])
                    {
                        continue;
                    }

                    if (i >= mergedCache.TimeSeries.Count &&
                        layer.NoGaps)
                    {
                        localGapsCount++;
                        continue;
                    }

                    // Every parallel series gets a NaN at the same position, keeping all of them
                    // equal in length to TimeSeries. Without NoGaps, positions past the end are
                    // appended this way.
                    mergedCache.TimeSeries.Insert(i, tempList[i]);
                    mergedCache.HighSeries.Insert(i, double.NaN);
                    mergedCache.LowSeries.Insert(i, double.NaN);
                    mergedCache.OpenSeries.Insert(i, double.NaN);
                    mergedCache.CloseSeries.Insert(i, double.NaN);
                    mergedCache.VolumeSeries.Insert(i, double.NaN);
                    mergedCache.BuyVolumeSeries.Insert(i, double.NaN);
                    mergedCache.SellVolumeSeries.Insert(i, double.NaN);
                    mergedCache.ATOVolumeSeries.Insert(i, double.NaN);
                    mergedCache.OpenInterestSeries.Insert(i, double.NaN);
                    mergedCache.ValueSeries.Insert(i, double.NaN);
                }

                if (localGapsCount > localMaxGapsCount)
                    localMaxGapsCount = localGapsCount;
            }

            if(localMaxGapsCount > 0)
            {
                // Drops the last localMaxGapsCount union times and cuts every cache back to the
                // same length. Example: a union of 10 times where one cache ends after 7 under
                // NoGaps gives 3 gaps, so all lists end at position 7. The casts require the
                // series to be List instances.
                int startIndex = tempList.Count - localMaxGapsCount;
                tempList.RemoveRange(startIndex, localMaxGapsCount);
                foreach (var mergedCache in mergedCaches)
                {
                    if (mergedCache.TimeSeries.Count > startIndex)
                        ((List<DateTime>)mergedCache.TimeSeries).RemoveRange(startIndex, mergedCache.TimeSeries.Count - startIndex);

                    foreach (var series in new[]{
                        mergedCache.HighSeries, 
                        mergedCache.LowSeries, 
                        mergedCache.OpenSeries, 
                        mergedCache.CloseSeries,
                        mergedCache.VolumeSeries,
                        mergedCache.BuyVolumeSeries,
                        mergedCache.SellVolumeSeries,
                        mergedCache.ATOVolumeSeries,
                        mergedCache.OpenInterestSeries,
                        mergedCache.ValueSeries})
                    {
                        if (series.Count > startIndex)
                            ((List<double>)series).RemoveRange(startIndex, series.Count - startIndex);
                    }
                }
            }

            // The layer now holds the union list itself, not a copy.
            layer.TimeArrayNoNaN = tempList;
            int refBarIndex = -1;
            // The reference bar is mapped by time: the raw reference bar's time is looked up in
            // the union, and the last position is used when it is missing or RefBar is negative.
            if (layer.RefBar > -1)
                refBarIndex = tempList.IndexOf(layer.TimeArray[layer.RefBar]);

            layer.RefBarNoNaN = refBarIndex == -1 ? tempList.Count - 1 : refBarIndex;
            // When BarWindow.RefBarTime is DateTime.MaxValue, the current bar follows the
            // reference bar; otherwise it is the last union position.
            layer.CurBarNoNaN = layer.BarWindow.RefBarTime == DateTime.MaxValue ?
                layer.RefBarNoNaN : tempList.Count - 1;
            layer.ChgBarNoNaN = layer.ChgBar > 0 ? layer.RefBarNoNaN : 0;

            // Caches are paired with expressions by position, matching the order in which the
            // caller collected them.
            int exprIndex = 0;
            foreach (var expression in layer.Expressions)
            {
                var mergedCache = mergedCaches[exprIndex++];
                foreach (var group in expression.StudyGroups)
                {
                    group.Calculate(mergedCache);
                }

                mergedCache.Release();
            }
        }

		/// <summary>
		/// Incremental update of one layer. Returns false while any layer still awaits its full
		/// image. A multi-expression layer reruns the full pass without reloading database caches,
		/// which also clears and rebuilds the NaN state of every layer.
		/// </summary>
		public override bool PrepareLayerCacheNoNaN(int layerIdx, UpdateFlag flag)
		{
			if (flag == UpdateFlag.SwitchInterval)
				return true;

			try
			{
				if (chart.Layers.Where(item => item.IsNewLayer).Count() > 0)
				{
					AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "PrepareLayerCacheNoNaN => ChartID:", amChart.ChartID,
											" skip sending update layer:", layerIdx, ", some layer still wait for image");
					return false;
				}

				ChartLayerViewModel layer = chart.Layers[layerIdx];

				if (layer.Expressions.Count > 1)
				{
					return PrepareLayerCacheNoNaNFullImage(flag, false);
				}

                // Looks at the bar just before the current NoNaN position, which is treated as
                // completed and checked for a missing close.
                int curBar = layer.CurBarNoNaN - 1;
                ChartLayerViewModel primaryLayer = chart.Layers[chart.PrimaryLayerIndex];
                BarWidthVal.BarWidthType width = primaryLayer.BarWidth.WidthType;
                int bWidth = primaryLayer.BarWidth.BarWidth;
                bool isTickOrTNS = layer.IsTickOrTNS;
                var rtKey = "";

                // Runs for a chart without multiple layers or NaN, or for the primary layer of a
                // multi-layer chart. It may record a new NaN bar and then push an update to every
                // other layer.
                if (!chart.IsMultipleLayerOrNaN || (chart.Layers.Count > 1 && layerIdx == chart.PrimaryLayerIndex))
                {
                    if (curBar >= 0 && !chart.NaNIndexList.Contains(curBar) && primaryLayer.Expressions.Count > 0)
                    {
                        if (!isTickOrTNS)
                        {
                            rtKey = AMStudyCacheState.Instance.RTKey(amChart.ChartID, primaryLayer.LayerIndex,
                                primaryLayer.Expressions[0].Instrument.Symbol, (int)width, bWidth);
                        }

                        // The primary cache is read with the primary layer's first expression and
                        // this layer's tick-or-TNS flag, and is released right after the check.
                        StudyCache primaryStudyCache = isTickOrTNS ? PrepareStudyCache(primaryLayer.Expressions[0].StudyCache) :
                            PrepareStudyCache(primaryLayer.Expressions[0], rtKey, primaryLayer.CurBar);
                        var closeSeries = primaryStudyCache.CloseSeries;
                        if (closeSeries != null && closeSeries.Count > curBar && curBar > 1)
                        {
                            // Only the first NaN of a run is recorded: curBar is inserted only
                            // when the bar before it has a close. Example: closes [.., 4.1, NaN]
                            // at curBar-1 and curBar add curBar; [.., NaN, NaN] adds nothing.
                            bool predCurBarIsNaN = closeSeries.Count > (curBar - 2) && double.IsNaN(closeSeries[curBar - 1]);
                            if (double.IsNaN(closeSeries[curBar]) && !predCurBarIsNaN)
                            {
                                // Inserted at the head so the largest index comes first, matching
                                // the descending order ProcessMultiLayers produces.
                                chart.NaNIndexList.Insert(0, curBar);
                            }

                            // Every other layer is sent an update with the same flag whenever
                            // curBar is in range, whether or not a NaN index was added.
                            foreach (ChartLayerViewModel item in chart.Layers.Where(item => item.LayerIndex != chart.PrimaryLayerIndex).ToList())
                            {
                                amChart.SendLayerUpdate(item.LayerIndex, flag);
                            }
                        }

                        primaryStudyCache.Release();
                    }
                }

				foreach (var expr in layer.Expressions)
				{
                    // Only expressions flagged for recalculation are processed; the flag is
                    // cleared after their cache is released.
                    if (expr.NeedCalculate)
                    {
                        var symbol = expr.Instrument.Symbol;
                        // The RT key uses this layer's index but the primary layer's bar width.
                        rtKey = AMStudyCacheState.Instance.RTKey(amChart.ChartID, layerIdx, symbol, (int)width, bWidth);
                        StudyCache studyCache = isTickOrTNS ? PrepareStudyCache(expr.StudyCache) :
                                                PrepareStudyCache(expr, rtKey, layer.CurBar);
                        for (int i = 0; i < expr.StudyGroups.Count; i++)
                        {
                            expr.StudyGroups[i].Calculate(studyCache);
                        }

                        if (!isTickOrTNS)
                        {
                            // A non-primary layer is first merged onto the primary timeline, so
                            // the shared NaN indexes are applied afterwards to positions in that
                            // merged series.
                            if (layerIdx != chart.PrimaryLayerIndex)
                                MergeTimeSeriesOfMultipleLayer(layer, studyCache);

                            // The indexes are applied in list order, largest first, so removing a
                            // later bar does not shift the earlier indexes still to be applied.
                            foreach (int nanIndex in chart.NaNIndexList)
                            {
                                PruneNaN(studyCache, nanIndex);
                            }

                            int curBarNanIndex = studyCache.TimeSeries.IndexOf(expr.RTRefDateTime);
                            if (layer.IsSpecialChartType)
                            {
                                if (curBarNanIndex < 0)
                                {
                                    DateTime nearestDateTimeNaN = studyCache.TimeSeries.Where(item => item > expr.RTRefDateTime).FirstOrDefault();
                                    if (nearestDateTimeNaN != DateTime.MinValue)
                                    {
                                        curBarNanIndex = studyCache.TimeSeries.IndexOf(nearestDateTimeNaN);
                                    }
                                    else
                                    {
                                        curBarNanIndex = studyCache.CloseSeries.Count - 1;
                                    }
                                }

                                layer.CurBarNoNaN = layer.RefBarNoNaN = curBarNanIndex;
                                // Special chart types put the change bar at half the current bar.
                                // Example: CurBarNoNaN 40 gives ChgBarNoNaN 20.
                                layer.ChgBarNoNaN = layer.CurBarNoNaN / 2;
                            }
                            else
                            {
                                layer.ChgBarNoNaN = layer.CurBarNoNaN = layer.RefBarNoNaN = curBarNanIndex;
                            }

                            var primaryLayerNoNaN = chart.Layers[chart.PrimaryLayerIndex];
                            if (layer.LayerIndex != chart.PrimaryLayerIndex)
                            {
                                // A non-primary layer whose position differs takes the primary's
                                // current and reference bars. With TSEDelay it keeps the smaller
                                // change bar. Example: layer 20 and primary 25 give 20 with
                                // TSEDelay and 25 without it.
                                if (layer.CurBarNoNaN != primaryLayerNoNaN.CurBarNoNaN)
                                {
                                    layer.CurBarNoNaN = primaryLayerNoNaN.CurBarNoNaN;
                                    layer.RefBarNoNaN = primaryLayerNoNaN.RefBarNoNaN;
                                    layer.ChgBarNoNaN = amChart.TSEDelay ?
                                                            Math.Min(layer.ChgBarNoNaN, primaryLayerNoNaN.ChgBarNoNaN) : primaryLayerNoNaN.ChgBarNoNaN;
                                }
                            }

                            // Times are copied into a new list, so the layer does not keep the
                            // cache's own series after the cache is released.
                            layer.TimeArrayNoNaN = new List<DateTime>();
                            foreach (DateTime value in studyCache.TimeSeries)
                            {
                                DateTime time = new DateTime();
                                time = value;
                                layer.TimeArrayNoNaN.Add(time);
                            }
                        }
                        else
                        {
                            // Tick or TNS data is not pruned; raw indexes are reused and the
                            // cache's list is assigned directly.
                            layer.ChgBarNoNaN = layer.IsSpecialChartType ? 0 : layer.ChgBar;
                            layer.CurBarNoNaN = layer.CurBar;
                            layer.RefBarNoNaN = layer.RefBar;
                            layer.TimeArrayNoNaN = studyCache.TimeSeries;
                        }

                        studyCache.Release();
                        expr.NeedCalculate = false;
                    }
				}
				return true;
			}

			catch (Exception err)
			{
				AGChartUtils.LogConsole("AMStudyCalcEngineTSE", " PrepareLayerCacheNoNaN => layer:", layerIdx, ", error:", err.Message);
				return false;
			}
		}

		/// <summary>
		/// Recomputes studies for the layer behind one panel. A symbol switch returns true without
		/// work. Returns false when the layer has no expressions or when any layer's caches fail
		/// the readiness check.
		/// </summary>
		public override bool PreparePanelCacheNoNaN(ChartPanelViewModel panel, UpdateFlag flag)
		{
			ChartLayerViewModel layer = panel.LayerViewModel;

			if (flag == UpdateFlag.SwitchSymbol)
				return true;

			try
			{
				if (layer.Expressions.Count > 0 && IsReadyStudyCache(layer.CurBar))
				{
					foreach (var expression in layer.Expressions)
					{
						int width = (int)layer.BarWidth.WidthType;
						int barWidth = layer.BarWidth.BarWidth;
						string rtKey = string.Empty;

						bool isTickOrTNS = layer.IsTickOrTNS;

						if (!isTickOrTNS)
						{
							rtKey = AMStudyCacheState.Instance.RTKey(amChart.ChartID, layer.LayerIndex,
								expression.Instrument.Symbol, width, barWidth);
						}

						StudyCache studyCache = isTickOrTNS ? PrepareStudyCache(expression.StudyCache) :
											PrepareStudyCache(expression, rtKey, layer.CurBar);
						// Non-special chart types are merged onto the primary timeline when not
						// primary, then pruned. Special types skip the merge and are only pruned.
						if (!layer.IsSpecialChartType)
						{
							int curBarNanIndex;
							for (int i1 = 0; i1 < expression.StudyGroups.Count; i1++)
							{
								expression.StudyGroups[i1].Calculate(studyCache);
							}

							if (layer.LayerIndex != chart.PrimaryLayerIndex)
								MergeTimeSeriesOfMultipleLayer(layer, studyCache);

							foreach (int index in chart.NaNIndexList)
							{
								PruneNaN(studyCache, index);
							}

							curBarNanIndex = studyCache.TimeSeries.IndexOf(expression.RTRefDateTime);

							// A missing reference time (-1) and index 0 both become 0, so the
							// three indexes are never negative on this path.
							layer.RefBarNoNaN = layer.ChgBarNoNaN = layer.CurBarNoNaN = curBarNanIndex > 0 ? curBarNanIndex : 0;
							layer.TimeArrayNoNaN = new List<DateTime>();
							foreach (DateTime value in studyCache.TimeSeries)
							{
								DateTime time = new DateTime();
								time = value;
								layer.TimeArrayNoNaN.Add(time);
							}
							studyCache.Release();
							continue;
						}

						int curBarNanIndex2;
						for (int i = 0; i < expression.StudyGroups.Count; i++)
						{
							expression.StudyGroups[i].Calculate(studyCache);
						}

						foreach (int index in chart.NaNIndexList)
						{
							PruneNaN(studyCache, index);
						}

						curBarNanIndex2 = studyCache.TimeSeries.IndexOf(expression.RTRefDateTime);

						// IsSpecialChartType is true on this path, so the change bar is 0 here.
						layer.ChgBarNoNaN = layer.IsSpecialChartType ? 0 : curBarNanIndex2;
						layer.RefBarNoNaN = layer.CurBarNoNaN = curBarNanIndex2 > 0 ? curBarNanIndex2 : 0;
						layer.TimeArrayNoNaN = new List<DateTime>();
						foreach (DateTime value in studyCache.TimeSeries)
						{
							DateTime time = new DateTime();
							time = value;
							layer.TimeArrayNoNaN.Add(time);
						}
						studyCache.Release();
					}

					return true;
				}

				return false;
			}

			catch (Exception err)
			{
				AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "PreparePanelCacheNoNaN => layer:", panel.LayerViewModel.LayerIndex, ", error:", err.Message);
				return false;
			}
		}

		/// <summary>
		/// Multi-layer full image, using only the first expression of each layer. The primary cache
		/// sets the reference timeline; each other layer records which of its times to drop and
		/// which primary times to add, and is merged onto it. NaN indexes from both sources are
		/// then pruned from every cache, bar indexes are shifted down by the pruned count, and
		/// studies run.
		/// </summary>
		protected override void ProcessMultiLayers(int firstTickPrimaryLayer, int curBar)
		{
			try
			{
                ChartLayerViewModel primaryLayer = chart.Layers[chart.PrimaryLayerIndex];
                BarWidthVal.BarWidthType width = primaryLayer.BarWidth.WidthType;
                int barWidth = primaryLayer.BarWidth.BarWidth;
				bool IsTickOrTNS = primaryLayer.IsTickOrTNS;

				List<ChartLayerViewModel> nonPrimaryChartLayers = chart.Layers.Where(item => item.LayerIndex != chart.PrimaryLayerIndex).ToList();

				String rtKey = "";
				// Primary Layer
				if (!IsTickOrTNS)
				{
					rtKey = AMStudyCacheState.Instance.RTKey(amChart.ChartID, primaryLayer.LayerIndex,
					primaryLayer.Expressions[0].Instrument.Symbol, (int)width, barWidth);
					primaryLayer.Expressions[0].DbStudyCache = GetDbStudyCache(rtKey);
				}

				StudyCache primaryStudyCache = IsTickOrTNS ? PrepareStudyCache(primaryLayer.Expressions[0].StudyCache) :
					PrepareStudyCache(primaryLayer.Expressions[0], rtKey, primaryLayer.CurBar);

				// The primary's current and reference bars start at the position of its
				// RTRefDateTime, before any pruning.
				primaryLayer.CurBarNoNaN = primaryLayer.RefBarNoNaN = primaryStudyCache.TimeSeries.IndexOf(primaryLayer.Expressions[0].RTRefDateTime);
				primaryLayer.ChgBarNoNaN = 0;
				IList<DateTime> primaryTimeSeries = primaryStudyCache.TimeSeries;
				// Keyed by LayerIndex. The lookup later in this method uses the loop position, so
				// each layer's LayerIndex must equal its position in chart.Layers.
				Dictionary<int, StudyCache> allCaches = new Dictionary<int, StudyCache>();
				allCaches.Add(primaryLayer.LayerIndex, primaryStudyCache);

				foreach (var layer in nonPrimaryChartLayers)
				{
					if (!IsTickOrTNS)
					{
						rtKey = AMStudyCacheState.Instance.RTKey(amChart.ChartID, layer.LayerIndex,
						layer.Expressions[0].Instrument.Symbol, (int)width, barWidth);
						layer.Expressions[0].DbStudyCache = GetDbStudyCache(rtKey);
					}

					StudyCache studyCache = IsTickOrTNS ? PrepareStudyCache(layer.Expressions[0].StudyCache) :
						PrepareStudyCache(layer.Expressions[0], rtKey, layer.CurBar);
					IList<DateTime> timeSeriesCache = studyCache.TimeSeries;
					// Positions are taken from the first occurrence and sorted descending.
					// Example: layer [1,2,4] against primary [1,3,4] gives remove [1] and add [3].
					layer.RemoveTimeSeriesIndexes = timeSeriesCache.Where(item => !primaryTimeSeries.Contains(item)).Select(item => timeSeriesCache.IndexOf(item)).OrderByDescending(index => index).ToList();
					layer.AddTimeSeriesValues = primaryTimeSeries.Where(item => !timeSeriesCache.Contains(item)).ToList();
					MergeTimeSeriesOfMultipleLayer(layer, studyCache);

					//Update bars period
					layer.CurBarNoNaN = primaryLayer.CurBarNoNaN;
					layer.ChgBarNoNaN = primaryLayer.ChgBarNoNaN;
					layer.RefBarNoNaN = primaryLayer.RefBarNoNaN;

					allCaches.Add(layer.LayerIndex, studyCache);
				}

				// Taken before pruning. Every non-primary layer copied the primary's change bar of
				// 0, so this minimum is 0 and the change bars set below come out as 0.
				int minChangeBar = chart.Layers.Min(layer => layer.ChgBarNoNaN);

				// Primary NaN indexes run from the first non-NaN close up to the primary's current
				// bar, in descending order.
				chart.NaNIndexList = GetNaNIndexFromPrimaryCache(primaryStudyCache, firstTickPrimaryLayer, primaryLayer.CurBarNoNaN);
				var allStudyCaches = allCaches.Select(item => item.Value).ToList();
				int lastTickIndex = GetCacheFirstTickFromAllLayers(allStudyCaches);

				// When some layer's first tick differs from the primary's, the range before the
				// primary's first tick is also scanned across the non-primary caches, and the
				// merged list is de-duplicated and re-sorted descending.
				if (lastTickIndex != firstTickPrimaryLayer)
				{
					var nonPrimaryCaches = allCaches.Where(item => item.Key != chart.PrimaryLayerIndex).Select(item => item.Value).ToList();
					var nanIndexResult = GetNaNIndexFromNonPrimaryCache(nonPrimaryCaches, lastTickIndex, firstTickPrimaryLayer - 1);
					chart.NaNIndexList.AddRange(nanIndexResult);
					chart.NaNIndexList = chart.NaNIndexList.Distinct().OrderByDescending(index => index).ToList();
				}

				// All pruned indexes come from ranges ending at the primary's current bar, so each
				// one is treated as lying at or before it. Example: current bar 50 with 3 pruned
				// bars becomes 47; a reference bar of 0 stays 0.
				int count = chart.NaNIndexList.Count;

				for (int layerIdx = 0; layerIdx < chart.Layers.Count; layerIdx++)
				{
					var layer = chart.Layers[layerIdx];
					var cache = allCaches[layerIdx];
					foreach (int index in chart.NaNIndexList)
					{
						PruneNaN(cache, index);
					}

					if (layerIdx != chart.PrimaryLayerIndex)
					{
						layer.CurBarNoNaN = layer.CurBarNoNaN - count;
						layer.RefBarNoNaN = layer.RefBarNoNaN > 0 ? layer.RefBarNoNaN - count : 0;
					}
					else
					{
						layer.CurBarNoNaN = layer.CurBarNoNaN - count;
						layer.RefBarNoNaN = layer.RefBarNoNaN > 0 ? layer.RefBarNoNaN - count : 0;
					}

					layer.ChgBarNoNaN = minChangeBar > 0 ? minChangeBar - count : 0;
					layer.TimeArrayNoNaN = new List<DateTime>();
					foreach (DateTime value in cache.TimeSeries)
					{
						DateTime time = new DateTime();
						time = value;
						layer.TimeArrayNoNaN.Add(time);
					}

					//studies group
					for (int stdIdx = 0; stdIdx < layer.Expressions[0].StudyGroups.Count; stdIdx++)
					{
						layer.Expressions[0].StudyGroups[stdIdx].Calculate(cache);
					}

					// Clearing the flag here lets layer updates run again once the multi-layer
					// image is done.
					layer.IsNewLayer = false;
				}

				foreach (var item in allCaches)
				{
					item.Value.Release();
				}

				allCaches.Clear();
			}
			catch (Exception error)
			{
				AGChartUtils.LogConsole("AMStudyCalcEngineTSE", " ProcessMultiExchanges => error:", error.Message);
			}
		}

		/// <summary>
		/// Checks readiness in a fixed order and returns false at the first failure after logging
		/// it. Every layer needs an expression; every expression needs an instrument with InstData;
		/// for data that is not tick or TNS, each RT key's database data must be complete; each
		/// layer of a multi-layer chart needs enough bars back; and the study caches must be ready.
		/// </summary>
		public override bool ValidateDataIsReady()
		{
			//Validate expression not null
			bool isEmpty = chart.Layers.Where(layer => layer.Expressions.Count == 0).Count() > 0;
			if (isEmpty)
			{
				AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "ValidateDataIsReady => Found empty expression.");
				return false;
			}

			//Validate instrument not null
			foreach (var layer in chart.Layers)
			{
				foreach (var expression in layer.Expressions)
				{
					if (expression.Instrument == null || expression.Instrument.InstData == null)
					{
						AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "ValidateDataIsReady => Found empty instrument.");
						return false;
					}
				}
			}

			String chartid = this.amChart.ChartID;
			ChartLayerViewModel primaryLayer = chart.Layers[chart.PrimaryLayerIndex];
			BarWidthVal.BarWidthType width = primaryLayer.BarWidth.WidthType;
			int barWidth = primaryLayer.BarWidth.BarWidth;
			bool bTickOrTNS = primaryLayer.IsTickOrTNS;
			if (!bTickOrTNS)
			{
				bool statusComplete = true;
				//Validate cache complete
				for (int i = 0; i < chart.Layers.Count; i++)
				{
					var layer = chart.Layers[i];
					foreach (var expression in layer.Expressions)
					{
						var instrument = expression.Instrument;
						// Each key uses the layer's position and the primary layer's width,
						// matching the keys the full pass builds.
						var rtKey = AMStudyCacheState.Instance.RTKey(chartid, i, instrument.Symbol, (int)width, barWidth);
						statusComplete = AMStudyCacheState.Instance.IsDataComplete(rtKey);
						if (!statusComplete)
						{
							break;
						}
					}

					if (!statusComplete)
						break;
				}

				if (!statusComplete)
				{
					AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "ValidateDataIsReady => Data from database are not complete.");
					return false;
				}
			}

			if (chart.Layers.Count > 1)
			{
				// A layer qualifies once CurBar reaches BarsBack - 1. Example: BarsBack 300 needs
				// CurBar of at least 299.
				IList<int> barBackNotReadyList = chart.Layers.Where(layer => layer.CurBar < layer.BarWindow.BarsBack - 1)
											.Select(layer => layer.LayerIndex).ToList();

				if (barBackNotReadyList.Count > 0)
				{
					AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "ValidateDataIsReady => Bar backs are not enough");
					foreach (var layerIdx in barBackNotReadyList)
					{
						AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "- layer:", layerIdx, ", receivedBarback:", chart.Layers[layerIdx].CurBar,
												" requestBarBack:", chart.Layers[layerIdx].BarWindow.BarsBack);
					}

					return false;
				}
			}

			int curBar = chart.Layers[chart.PrimaryLayerIndex].CurBar;
			if (!IsReadyStudyCache(curBar))
			{
				AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "ValidateDataIsReady => ChartID:", amChart.ChartID, " StudyCache is not ready.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Every layer must share the primary layer's BarWidth, and each layer's caches must hold
		/// at least curBar bars, with curBar taken from the caller.
		/// </summary>
		protected override bool IsReadyStudyCache(int curBar)
		{
			BarWidthVal barWidth = chart.Layers[chart.PrimaryLayerIndex].BarWidth;
			foreach (var layer in chart.Layers)
			{
				if (!layer.BarWidth.Equals(barWidth))
				{
					AGChartUtils.LogConsole("AMStudyCalcEngineTSE", "IsReadyStudyCache => Bar width type is not the same as primary layer:", barWidth.ToString());
					return false;
				}

				if (!IsReadyStudyCache(layer, curBar))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// False for a layer without expressions or with a null StudyCache. Tick or TNS data needs
		/// only a non-null cache. Other data needs a non-empty time series of at least curBar
		/// entries and non-null price, volume and open-interest series.
		/// </summary>
		private bool IsReadyStudyCache(ChartLayerViewModel layer, int curBar)
		{
			if (layer.Expressions.Count == 0)
				return false;

			foreach (var expression in layer.Expressions)
			{
				StudyCache cache = expression.StudyCache;

				if (cache == null)
				{
					return false;
				}

				if (!layer.IsTickOrTNS)
				{
					if (cache.TimeSeries == null ||
					   cache.TimeSeries.Count == 0 ||
					   cache.TimeSeries.Count < curBar)
					{
						return false;
					}

					if (cache.HighSeries == null)
					{
						return false;
					}

					if (cache.LowSeries == null)
					{
						return false;
					}

					if (cache.OpenSeries == null)
					{
						return false;
					}

					if (cache.CloseSeries == null)
					{
						return false;
					}

					if (cache.BuyVolumeSeries == null)
					{
						return false;
					}

					if (cache.SellVolumeSeries == null)
					{
						return false;
					}

					if (cache.VolumeSeries == null)
					{
						return false;
					}

					if (cache.ATOVolumeSeries == null)
					{
						return false;
					}

					if (cache.OpenInterestSeries == null)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// For a primary layer that is not tick or TNS, reloads each expression's DbStudyCache and
		/// stops at the first expression whose merged close series has a non-NaN value. Returns
		/// that value's index, or -1 when none is found.
		/// </summary>
		protected override int GetCacheFirstTickPrimarylayer()
		{
			int firstIndex = -1;

            ChartLayerViewModel primaryLayer = chart.Layers[chart.PrimaryLayerIndex];
            if (!primaryLayer.IsTickOrTNS)
            {
                ChartExpressionCollection expressions = primaryLayer.Expressions;
                int expCount = expressions.Count;
                for (int i = 0; i < expCount && firstIndex == -1; i++)
                {
                    String rtKey = AMStudyCacheState.Instance.RTKey(amChart.ChartID, primaryLayer.LayerIndex, expressions[i].Symbol,
                                (int)primaryLayer.BarWidth.WidthType, primaryLayer.BarWidth.BarWidth);
                    expressions[i].DbStudyCache = GetDbStudyCache(rtKey);
                    StudyCache studyCache = PrepareStudyCache(expressions[i], rtKey, primaryLayer.CurBar);
                    IList<double> closeSeries = studyCache.CloseSeries;
                    for (int j = 0; j < closeSeries.Count; j++)
                    {
                        if (!double.IsNaN(closeSeries[j]))
                        {
                            firstIndex = j;
                            break;
                        }
                    }
                }
            }

			return firstIndex;
		}

        /// <summary>
        /// Scans from endIndex down to startIndex and records positions whose close is NaN or
        /// beyond the close series, so the result is descending. A bar whose period has not yet
        /// ended is skipped: a minute bar while start + width is after UtcNow, a day bar while
        /// start + width days is after today. Example: a 5-minute bar at 10:00 checked at 10:03 is
        /// skipped.
        /// </summary>
        private List<int> GetNaNIndexFromPrimaryCache(StudyCache primaryCache, int startIndex, int endIndex)
        {
            List<int> retList = new List<int>();
            int primaryLayerIndex = chart.PrimaryLayerIndex;
            IList<DateTime> timeSeries = primaryCache.TimeSeries;
            BarWidthVal barWidth = chart.Layers[primaryLayerIndex].BarWidth;
            TimeKeeper timeKeeper = amclient.Client.CoreMain.TimeKeeper;
            IList<double> closeSeries = primaryCache.CloseSeries;
            int maxTimeSeriesIndex = closeSeries.Count - 1;

            for (int i = endIndex; i >= startIndex; i--)
            {
                if (i > maxTimeSeriesIndex || double.IsNaN(closeSeries[i]))
                {
                    if (barWidth.BarWidth > 0)
                    {
                        if (barWidth.WidthType == BarWidthVal.BarWidthType.Minute)
                        {
                            if (timeSeries[i].AddMinutes(barWidth.BarWidth) > timeKeeper.UtcNow)
                            {
                                continue;
                            }
                        }
                        else if (barWidth.WidthType == BarWidthVal.BarWidthType.Day)
                        {
                            if (timeSeries[i].AddDays(barWidth.BarWidth) > timeKeeper.UtcNow.Date)
                            {
                                continue;
                            }
                        }
                    }

                    retList.Add(i);
                }
            }

            return retList;
        }

		/// <summary>
		/// Loads the database cache on first use. Returns null when none can be loaded; otherwise
		/// merges it with live bars up to layerCurbar.
		/// </summary>
		private StudyCache PrepareStudyCache(ChartExpression expression, string rtKey, int layerCurbar)
		{
			if (expression.DbStudyCache == null)
			{
				expression.DbStudyCache = GetDbStudyCache(rtKey);
			}
			StudyCache ret = null;
			if (expression.DbStudyCache != null)
			{
				ret = expression.MergeStudyCache(layerCurbar);
			}

			return ret;
		}

		/// <summary>
		/// Returns null when no request is registered for the RT key. ActualNumFwd is reset to 0
		/// before the local query. When the query finds nothing and the response reports
		/// NoDataError, an empty DbStudyCache carrying the request's delay and snapshot settings is
		/// returned instead of null.
		/// </summary>
		private DbStudyCache GetDbStudyCache(string rtKey)
		{
			TSSRequestMessage requestMessage = AMStudyCacheState.Instance.GetRequestMsgFromRTKey(rtKey);
			DbStudyCache dbCache = null;
			if (requestMessage != null)
			{
				GetBarsRequestMessage curRequestMessage = requestMessage as GetBarsRequestMessage;
				curRequestMessage.ActualNumFwd = 0;
				dbCache = amclient.SQLiteMgr.QueryLocalDBStudyCache(curRequestMessage, false, true, true);
				if (curRequestMessage.ResponseTSSErrCode == TSSErrorCodes.NoDataError && dbCache == null)
				{
					dbCache = new DbStudyCache(curRequestMessage.Delay, curRequestMessage.Snapshot);
				}
			}
			
				return dbCache;
		}

		/// <summary>
		/// A position counts as NaN only when no non-primary cache has a non-NaN close there;
		/// positions past a cache's end count as NaN. Example: at index 5, one cache with NaN and
		/// another with 3.2 means 5 is not recorded. Timing uses the primary expression's database
		/// timeline and layer 0's bar width, and an empty cache list yields an empty result.
		/// </summary>
		protected override List<int> GetNaNIndexFromNonPrimaryCache(List<StudyCache> studyCaches, int startIndex, int endIndex)
		{
			List<int> retList = new List<int>();
			if (studyCaches.Count > 0)
			{
				IList<DateTime> timeSeries = chart.Layers[chart.PrimaryLayerIndex].Expressions[0].DbStudyCache.TimeSeries;
				BarWidthVal barWidth = chart.Layers[0].BarWidth;
				TimeKeeper timeKeeper = amclient.Client.CoreMain.TimeKeeper;
				List<IList<double>> closeSerieses = studyCaches.Select(item => item.CloseSeries).ToList();

				for (int idx = endIndex; idx >= startIndex; idx--)
				{
					if (closeSerieses.Where(closeSeries => closeSeries.Count > idx && !double.IsNaN(closeSeries[idx])).Count() == 0)
					{
						if (barWidth.BarWidth > 0)
						{
							if (barWidth.WidthType == BarWidthVal.BarWidthType.Minute)
							{
								if (timeSeries[idx].AddMinutes(barWidth.BarWidth) > timeKeeper.UtcNow)
								{
									continue;
								}
							}
							else if (barWidth.WidthType == BarWidthVal.BarWidthType.Day)
							{
								if (timeSeries[idx].AddDays(barWidth.BarWidth) > timeKeeper.UtcNow.Date)
								{
									continue;
								}
							}
						}

						retList.Add(idx);
					}
				}
			}
			return retList;
		}
		#endregion
	}
}
