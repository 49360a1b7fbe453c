/*
 * ChartManager connects a chart to a client and turns the chart's state into update objects for
 * it. The three-argument constructor assigns handler delegates on layer 0, so that layer's events
 * reach virtual send methods, which do nothing here and are left for a subclass to override. The
 * Prepare methods walk the chart from layers to panels, study groups, studies and lines. They copy
 * time stamps and line values from each layer's change bar onward, replace NaN values with GAP and
 * round the others. Full updates also carry axis, panel and study metadata.
 * PrepareChartTableUpdate instead reads field lists from the chart template and groups the values
 * by expression symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelreVel.WebServer;
using SelreVel.Windows.Media;
using SelreVel.Logging;
using SelreVel.Charts.DataModels;
using SelreVel.Charts.Models;
using SelreVel.Charts.ViewModels;
using SelreVel.Studies;
using SelreVel.Quotes;
using SelreVel.Charts;
using SelreVel.TrendLines;
using SelreVel.TrendLines.ViewModels;
using SelreVel.Utilities;
using Newtonsoft.Json;
using SelreVel.Core;

namespace SelreVel.WebServer
{
	public class ChartManager
	{
		ChartClient client;
		string id;
		Chart chart;
		/// <summary>
		/// Sent in place of NaN values by both PrepareStudyUpdate and PrepareChartTableUpdate. It
		/// is also the default HorizontalVal of every line that is not a HorizontalLine.
		/// </summary>
		public const double GAP = 1.09e+24;

		/// <summary>
		/// The base implementation does nothing. These virtual methods are where a subclass sends
		/// the prepared data to the client.
		/// </summary>
		public virtual void SendUpdate (UpdateFlag flag)
		{
		}

		public virtual void SendLayerUpdate (int layer, UpdateFlag flag)
		{
		}

		public virtual void InstrumentChanged (int layer)
		{
		}

		public virtual void SendTitleUpdate (EventArgs e, int layer)
		{
		}

		public virtual void SendAlertMessageBox (EventArgs e, int layer)
		{
		}

		public virtual void OnRTDataResponse (int layer, string symbol, int barType, int barWidth)
		{

		}

		public virtual void OnTSSExtraSymbolRequest (int layerIndex, string extraSymbol, int barType, int barWidth, int barBacks, int barFwd, ChartLayerViewModel.StudyExtraSymbolResponseDelegate studyCallback)
		{

		}

		public virtual void PushData ()
		{
		}

		public virtual void PushChartStudyData ()
		{
		}

		public virtual void SendPanelUpdate (ChartPanelViewModel panel, int layerIndex, int panelIndex)
		{
		}

		public virtual void SendStudyUpdate (ChartPanelViewModel panel, int index)
		{
		}

		public virtual void SendPriceUpdate (ChartExpression expr, int layer, int panel)
		{
		}

		/// <summary>
		/// This constructor assigns no handlers, and id stays null, so layer events are not routed
		/// to this manager.
		/// </summary>
		public ChartManager (ChartClient client, Chart chart)
		{
			this.client = client;
			this.chart = chart;
		}

		public ChartManager (ChartClient client, string id, Chart chart)
		{
			this.client = client;
			this.id = id;
			this.chart = chart;

			// Handlers are assigned on layer 0 only. Events raised by other layers do not reach
			// these methods, and the chart must have a layer 0.
			ChartLayerViewModel layer0 = this.chart.Layer (0);
			layer0.InstrumentChangedHandler = new Action<int> (this.InstrumentChanged);
			layer0.TitleUpdateHandler = new Action<EventArgs, int> (this.SendTitleUpdate);
			// Data updates go through SendDataUpdate rather than straight to a virtual method,
			// because the update kind is decided from the layer's EventType.
			layer0.UpdateHandler = new Action<int> (this.SendDataUpdate);
			layer0.PanelUpdateHandler = new Action<ChartPanelViewModel, int, int> (this.SendPanelUpdate);
			layer0.PriceUpdateHandler = new Action<ChartExpression, int, int> (this.SendPriceUpdate);
			layer0.SendAlertMessageBoxHandler = new Action<EventArgs, int> (this.SendAlertMessageBox);
			layer0.OnRTDataResponse = new Action<int, string, int, int> (this.OnRTDataResponse);
			layer0.OnTSSExtraSymbolRequest = new Action<int, string, int, int, int, int, ChartLayerViewModel.StudyExtraSymbolResponseDelegate> (this.OnTSSExtraSymbolRequest);
		}

		public Chart Chart {
			get {
				return this.chart;
			}
		}

		/// <summary>
		/// An index outside the chart's Layers is ignored without error.
		/// </summary>
		protected void SendDataUpdate (int layerIndex)
		{
            if (layerIndex >= 0 && layerIndex < this.chart.Layers.Count)
            {
                ChartLayerViewModel layer = this.chart.Layer(layerIndex);
                if (layer != null)
                {
                    // EventType 0 sends a layer-level INSTRUMENT update, 1 a chart-wide NEWBAR
                    // update, and any other value a layer-level DATA update.
                    if (layer.EventType == 0)
                        SendLayerUpdate(layerIndex, UpdateFlag.INSTRUMENT);
                    else if (layer.EventType == 1)
                        SendUpdate(UpdateFlag.NEWBAR);
                    else
                        SendLayerUpdate(layerIndex, UpdateFlag.DATA);
                }
            }
		}

		protected ChartData PrepareUpdate (UpdateFlag flag)
		{
			ChartData data = new ChartData ();
			data.Type = (int)flag;

			// For FULL or NEWBAR updates on a chart where IsMultipleLayerOrNaN is true, each
			// layer's ChgBarNoNaN is set to 0 before preparing it. The NoNaN series is then sent
			// from its start, and the reset stays on the layer object afterwards.
			bool forceChgBarNoNaN = ((flag == UpdateFlag.FULL || flag == UpdateFlag.NEWBAR)
				&& this.chart.IsMultipleLayerOrNaN);
			for (int i = 0; i < this.chart.Layers.Count; ++i) {
				ChartLayerViewModel layer = this.chart.Layer (i);
				if (forceChgBarNoNaN)
					layer.ChgBarNoNaN = 0;
				ChartLayerData layerUpd = this.PrepareLayerUpdate (layer, flag);
				data.Layers.Add (layerUpd);
			}

			data.PrimaryLayerIndex = chart.PrimaryLayerIndex;

			return data;
		}

		/// <summary>
		/// Wraps one layer's data in a ChartLayerUpdate whose ID is the layer symbol. The inner
		/// data may carry a different ID, taken from the first expression.
		/// </summary>
		protected ChartLayerUpdate PrepareLayerUpdate (int layerIndex, UpdateFlag flag)
		{
			ChartLayerUpdate layerUpd = new ChartLayerUpdate ();

			ChartLayerViewModel layer = this.chart.Layer (layerIndex);
			layerUpd.ID = layer.Symbol;
			layerUpd.Type = (int)flag;
			layerUpd.Layer = this.PrepareLayerUpdate (layer, flag);

			return layerUpd;
		}

		protected ChartLayerData PrepareLayerUpdate (ChartLayerViewModel layer, UpdateFlag flag)
		{
			// Under TSE the NoNaN series is always used; otherwise it is used only when the chart
			// is multi-layer or has NaN. The same choice picks ChgBar, CurBar and RefBar below, so
			// bar indices match the times sent.
			bool useNoNaN = true;
			IList<DateTime> times = null;
			if (!layer.EnableTSE) {
				useNoNaN = this.chart.IsMultipleLayerOrNaN;
				times = useNoNaN ? layer.TimeArrayNoNaN : layer.TimeArray;
			} else {
				useNoNaN = true;
				times = layer.TimeArrayNoNaN;
			}

			ChartLayerData layerUpd;		
			// chgBar is the first bar index sent. For example, 500 times with a ChgBar of 498 send
			// 2 time stamps in a DATA update, but all 500 in a FULL update, because FULL resets
			// chgBar to 0.
			int chgBar = useNoNaN ? layer.ChgBarNoNaN : layer.ChgBar;
			int length = (times == null) ? 0 : times.Count;
			if (flag == UpdateFlag.FULL) {
				TimeAxisDataModel axis = layer.TimeAxis;
				ChartLayerFullUpdate layerFullUpd = new ChartLayerFullUpdate ();
				layerFullUpd.Alignment = axis.Alignment;
				layerFullUpd.AutoScale = axis.AutoScale;
				layerFullUpd.BarIndex = axis.BarIndex;
				layerFullUpd.BarPitch = (int)axis.BarPitch;
				layerFullUpd.RefTime = axis.RefTime.ToTimestamp ();

				chgBar = 0;
				layerUpd = layerFullUpd;
			} else {
				layerUpd = new ChartLayerData ();
			}

			// Capacity is reserved only when there are bars past chgBar. Otherwise the list stays
			// empty, because the loop below adds nothing.
			List<double> dateDataSet = (length > chgBar) ? 
				new List<double> (length - chgBar)
				: new List<double> ();
			List<ChartPanelData> panels = new List<ChartPanelData> (layer.Panels.Count);
			layerUpd.Panels = panels;
			layerUpd.Times = dateDataSet;
			layerUpd.BarWidth = new BarWidth (layer.BarWidth);
			// Under TSE the actual bar window is sent instead of the configured one.
			if (layer.EnableTSE) {
				layerUpd.BarWindow = new BarWindow (layer.ActualBarWindow);
			} else {
				layerUpd.BarWindow = new BarWindow (layer.BarWindow);
			}
			layerUpd.DataRules = new DataRules (layer.DataRules);
			layerUpd.ChgBar = chgBar;
			layerUpd.CurBar = useNoNaN ? layer.CurBarNoNaN : layer.CurBar;
			layerUpd.RefBar = useNoNaN ? layer.RefBarNoNaN : layer.RefBar;

			char[] delimiter = new char[] { ',' };
			// StringSplitOptions.None keeps empty entries, so two adjacent commas yield an empty
			// symbol in that position.
			string[] symbols = layer.Symbols.Split (delimiter, StringSplitOptions.None);
			layerUpd.Symbols = symbols;
			layerUpd.LabelIndex = layer.LabelIndex;

			// The layer ID is replaced by the first expression's symbol whenever the layer has
			// expressions.
			if (layer.Expressions.Count > 0)
				layerUpd.ID = layer.Expressions [0].Symbol;

			for (int i = chgBar; i < length; ++i) {
				DateTime dt = times [i];
				dateDataSet.Add (dt.ToTimestamp ());
			}
                
			// The same chgBar is passed down so each study data array starts at the same bar as
			// the Times list.
			for (int j = 0; j < layer.Panels.Count; ++j) {
				ChartPanelViewModel panel = layer.Panels [j];
				ChartPanelData panelUpd = this.PreparePanelUpdate (panel, flag, chgBar, layer.LayerIndex, j);
				panels.Add (panelUpd);
			}

			return layerUpd;
		}

		protected ChartPanelData PreparePanelUpdate (ChartPanelViewModel panel, UpdateFlag flag, int chgBar, int layerIndex, int panelIndex)
		{
			ChartPanelData panelUpd;
			// FULL adds height and price axis. NEWBAR instead reports whether every study already
			// has data.
			if (flag == UpdateFlag.FULL) {
				panelUpd = new ChartPanelFullUpdate () {
					Height = panel.Height,
					PriceAxis = panel.PriceAxis
				};
			} else {
				panelUpd = new ChartPanelData ();
				if (flag == UpdateFlag.NEWBAR) {
					panelUpd.DataReady = VerifyDataReady (panel.StudyGroups);
				}
			}

			List<StudyGroupData> studySets = new List<StudyGroupData> ();
			panelUpd.StudyGroups = studySets;
			foreach (StudyGroup studyGroup in panel.StudyGroups) {
				studySets.Add (this.PrepareStudyUpdate (studyGroup, flag, chgBar, layerIndex));
			}

			// A panel with no study groups sends its master group, so each panel carries at least
			// one group.
			if (studySets.Count == 0) {
				studySets.Add (this.PrepareStudyUpdate (panel.MasterStudyGroup, flag, chgBar, layerIndex));
			}

			panelUpd.GroupIndex = this.Chart.GetGroupIndex (layerIndex, panelIndex);
			panelUpd.StackIndex = panel.StackIndex;
			panelUpd.PriceAxisPosition = panel.PriceAxisPosition;

			return panelUpd;
		}

		/// <summary>
		/// Stops at the first study without data and returns false. An expert advisor needs its
		/// Line's TextArray; any other study needs its Line's DataArray. With no studies the result
		/// is true.
		/// </summary>
		private bool VerifyDataReady (StudyGroupCollection studyGroups)
		{
			bool result = true;
			foreach (StudyGroup studyGroup in studyGroups) {
				foreach (Study study in studyGroup.Studies) {
					if (study.IsExpertAdvisor) {
						if (study.Line == null || (study.Line as TextLine).TextArray == null) {
							result = false;
						}
					} else if (study.Line == null || study.Line.DataArray == null) {
						result = false;
					}
					if (!result)
						return result;
				}
			}
			return result;
		}

		protected StudyGroupData PrepareStudyUpdate (StudyGroup group, UpdateFlag flag, int chgBar,int layerIndex)
		{
			StudyGroupData studyGroupUpd = new StudyGroupData ();

			List<StudyData> studies = new List<StudyData> ();
			studyGroupUpd.Studies = studies;
			studyGroupUpd.Scale = (int)group.Expression.Scale.Scale;
			studyGroupUpd.Symbol = group.Expression.Symbol;

			StudyFullUpdate parentFullUpd = null;
			// A group scale of 0 falls back to the instrument data scale, when that exists and is
			// positive.
			if (studyGroupUpd.Scale == 0 && group.Expression.Instrument != null && group.Expression.Instrument.InstData != null && group.Expression.Instrument.InstData.Scale > 0) {
				studyGroupUpd.Scale =(int)group.Expression.Instrument.InstData.Scale;
			}
			foreach (Study study in group.Studies) {
				int scale = 6;
				// ConvertToStudyData always builds a StudyFullUpdate, so the casts to
				// StudyFullUpdate below hold.
				StudyData studyUpd = this.ConvertToStudyData (study, StudyCommands.GetID (study.GetType ()), flag, layerIndex);
				studies.Add (studyUpd);
				// The first study in a group acts as the parent. A later study whose Flags equal
				// OVERLAY takes the group scale when the parent is primitive, or else the parent's
				// scale when that is above 2.
				if (parentFullUpd == null) {
					parentFullUpd = studyUpd as StudyFullUpdate;
				} else if (((StudyFullUpdate)studyUpd).Flags == StudyFlags.OVERLAY) {
					if (parentFullUpd.Flags == StudyFlags.PRIMITIVE) {
						((StudyFullUpdate)studyUpd).Scale = studyGroupUpd.Scale;
						((StudyFullUpdate)studyUpd).MaxDataScale = studyGroupUpd.Scale;
					}
					else if (parentFullUpd.Scale > 2) {
						((StudyFullUpdate)studyUpd).Scale = parentFullUpd.Scale;
						((StudyFullUpdate)studyUpd).MaxDataScale = parentFullUpd.Scale;
					}
				}
				// Rounding digits are the larger of the study and group scales, capped at 8, plus
				// 3. Study 2 and group 4 give 7; study 10 gives 8 + 3 = 11. This overwrites any
				// MaxDataScale set above.
				if (studyUpd is StudyFullUpdate) {
					scale = Math.Max (((StudyFullUpdate)studyUpd).Scale, studyGroupUpd.Scale);
				}
				if (scale > 8) {
					scale = 8;
				}
				scale += 3;
				((StudyFullUpdate)studyUpd).MaxDataScale = scale;
				// Lines are matched by position with studyUpd.Lines. ConvertToStudyData adds one
				// entry per study line in the same order.
				for (int i = 0; i < study.Lines.Count; ++i) {
					StudyLine studyLine = study.Lines [i];
					StudyLineData studyLineUpd = studyUpd.Lines [i];
					DirectionLine directionLine = studyLine as DirectionLine;
					TextLine textLine = studyLine as TextLine;
					// Direction lines send DirectionValue as integers. Math.Max keeps the capacity
					// at 0 when chgBar is past the end, and the loop then sends nothing.
					if (directionLine != null && directionLine.DirectionArray != null) {
						List<double> dataset = new List<double> (Math.Max (0, directionLine.DirectionArray.Count - chgBar));
						studyLineUpd.Data = dataset;

						for (int j = chgBar; j < directionLine.DirectionArray.Count; ++j) {
							dataset.Add ((int)directionLine.DirectionArray [j].DirectionValue);
						}
					} else if (textLine != null && textLine.TextArray != null) {
						// If chgBar exceeds the text count, TextData stays unset. Null entries are
						// kept as null so positions stay aligned with the times.
						if (chgBar <= textLine.TextArray.Count) {
							List<StudyTextData> dataset = new List<StudyTextData> (textLine.TextArray.Count - chgBar);
							studyLineUpd.TextData = dataset;

							for (int j = chgBar; j < textLine.TextArray.Count; ++j) {
								StudyText studyText = textLine.TextArray [j];
								StudyTextData textData = null;
								if (studyText != null) {
									textData = new StudyTextData ();
									textData.Text = studyText.Text;
									textData.Color = studyText.Color.ToHexColor ();
									// Top alignment means IsUp and SELL, Bottom means BUY and
									// Center means SUSPECT. Any other alignment leaves Signal at
									// its default.
									textData.IsUp = (studyText.VerticalAlignment == System.Windows.VerticalAlignment.Top) ? true : false;
									textData.Price = Math.Round (studyText.Price, scale);
									textData.Sentiment = studyText.Sentiment;
									switch(studyText.VerticalAlignment)
									{
									case System.Windows.VerticalAlignment.Top:
										textData.Signal = SignalFlag.SELL;
										break;
									case System.Windows.VerticalAlignment.Bottom:
										textData.Signal = SignalFlag.BUY;
										break;
									case System.Windows.VerticalAlignment.Center:
										textData.Signal = SignalFlag.SUSPECT;
										break;
									}
								}
								dataset.Add (textData);
							}
						}
					} else if ((studyLine.DataArray != null) && (chgBar <= studyLine.DataArray.Count)) {
						List<double> dataset = new List<double> (studyLine.DataArray.Count - chgBar);
						studyLineUpd.Data = dataset;

						for (int j = chgBar; j < studyLine.DataArray.Count; ++j) {
							double val = studyLine.DataArray [j];
							if (double.IsNaN (val)) {
								val = GAP;
							} else {
								val = Math.Round (val, scale);
							}
							dataset.Add (val);
						}
					}
				}
			}
			return studyGroupUpd;
		}

		public StudyData ConvertToStudyData (SelreVel.Studies.Study study, string id, UpdateFlag flag, int layerIndex)
		{
            // The flag argument is overwritten with FULL, so the non-FULL branches below never
            // run. Every result is a StudyFullUpdate with one line entry per study line.
            flag = UpdateFlag.FULL;

			StudyData studyUpd;
			if (flag == UpdateFlag.FULL) {
				StudyFullUpdate fullUpd = new StudyFullUpdate ();
				fullUpd.ID = id;
				fullUpd.Name = study.Name;
				fullUpd.Flags = (study.IsPrimitive ? StudyFlags.PRIMITIVE : StudyFlags.NORMAL) |
					(study.IsOverlay ? StudyFlags.OVERLAY : StudyFlags.NORMAL);
				fullUpd.Inputs = study.Parameters;
                // The parent is looked up in each panel's master group of this layer, stopping at
                // the first match. If the layer has panels but none match, the indices sent are
                // panel 0 and study -1. With no panels, both are 0.
                if (study.ParentStudy != null)
                {
                    int panelIndex = 0;
                    int dataIndex = 0;
                    foreach (var panel in Chart.Layers[layerIndex].Panels)
                    {
                        dataIndex = panel.MasterStudyGroup.Studies.IndexOf(study.ParentStudy);
                        if (dataIndex != -1)
                        {
                            panelIndex = Chart.Layers[layerIndex].Panels.IndexOf(panel);
                            break;
                        }
                    }
                    fullUpd.Extra.Add("ParentPanelIndex", panelIndex);
                    fullUpd.Extra.Add("ParentStudyIndex", dataIndex);
                }
                
				fullUpd.TypeFlags = (study.IsExpertAdvisor ? StudyTypeFlags.AUTOMATIC : StudyTypeFlags.UNKNOWN) 
                    | (study.IsSubStudy ? StudyTypeFlags.SUBSTUDY : StudyTypeFlags.UNKNOWN);

                if (study.Parameters != null)
                {
                    fullUpd.ParamValLabel = study.Parameters.ParamValLabel;
                }

                // Scale defaults to 2 when the study has none, and MaxDataScale is then left unset
                // here.
                fullUpd.Scale = 2;
                if (study.Scale != null)
                {
                    fullUpd.Scale = (int)study.Scale.Scale;
                    fullUpd.MaxDataScale = fullUpd.Scale;
                }

				studyUpd = fullUpd;
			} else {
				studyUpd = new StudyData ();
			}

			List<StudyLineData> studyLines = new List<StudyLineData> ();
			studyUpd.Lines = studyLines;
			StudyLine studyLine = study.Line;
			int i = 0;

			foreach (StudyLine line in study.Lines) {
				StudyLineData studyLineUpd = null;
				if (flag == UpdateFlag.FULL) {
					StudyLineFullUpdate lineFullUpd = new StudyLineFullUpdate ();
					lineFullUpd.ID = line.Label;
					lineFullUpd.PlotType = line.PlotType;					
					lineFullUpd.LineType = line.LineType;
					lineFullUpd.StackIndex = line.StackIndex;
					// HorizontalVal defaults to GAP and is replaced only for a HorizontalLine.
					lineFullUpd.HorizontalVal = GAP;
					if (line is HorizontalLine) {
						lineFullUpd.FieldType = SelreVel.Core.API.Price.BaseFieldUpdate.FieldType.Horizontal;
						lineFullUpd.HorizontalVal = ((HorizontalLine)line).Value;
					} else if (line is DirectionLine) {
						lineFullUpd.FieldType = SelreVel.Core.API.Price.BaseFieldUpdate.FieldType.STATE;
					} else if (line is TextLine) {
						lineFullUpd.FieldType = SelreVel.Core.API.Price.BaseFieldUpdate.FieldType.TEXT;
						if (study.IsExpertAdvisor) {
							lineFullUpd.TextDataType = TextDataTypeFlag.MARKERS;
						}
					} else if (line is TicLine) {
						lineFullUpd.FieldType = SelreVel.Core.API.Price.BaseFieldUpdate.FieldType.TICK;
					}
					else {   // regular line
						lineFullUpd.FieldType = SelreVel.Core.API.Price.BaseFieldUpdate.FieldType.Default;
					}
					// LineIndex records where the study's main Line sits among its Lines.
					if (line == studyLine) {
						((StudyFullUpdate)studyUpd).LineIndex = i;
					}
					studyLineUpd = lineFullUpd;
				} else {
					studyLineUpd = new StudyLineData ();
				}
				studyLineUpd.Label = line.Label;

				studyLineUpd.Color = line.Color.ToHexColor ();
				studyLineUpd.DownColor = null;
				studyLineUpd.Width = line.Width;
				// Down colors are sent only when UseDownColor is set. Each light color is sent
				// only when its integer value is not -1, and is null otherwise.
				if (line.UseDownColor) {
					studyLineUpd.DownColor = line.DownColor.ToHexColor ();
					studyLineUpd.LightColor = (int)line.LightColor != -1 ? line.LightColor.ToHexColor() : null;
					studyLineUpd.DownLightColor = (int)line.DownLightColor != -1 ? line.DownLightColor.ToHexColor() : null;
				}
			
				// Alternative colors are sent as their integer enum values.
				if (line.AltColors != null && line.AltColors.Count > 0) {
					studyLineUpd.DisplayColor = new List<int> ();
					foreach (StudyLineModel.AltColorType type in line.AltColors) {
						studyLineUpd.DisplayColor.Add ((int)type);
					}
				}
				studyLines.Add (studyLineUpd);
				i++;
			}

            // For expert advisors the sub-studies are counted as overlays, and every other
            // sub-study counts as an indicator.
            if (study.IsExpertAdvisor && study.ListSubStudy != null)
            {
                studyUpd.CountSubOverlay = study.ListSubStudy.Where(item => item.IsOverlay == true).Count();
                studyUpd.CountSubIndicator = study.ListSubStudy.Count - studyUpd.CountSubOverlay;
            }

			return studyUpd;
		}

		protected SymbolData PrepareSymbolUpdate (ChartExpression expr)
		{
			SymbolData symbol = new SymbolData () {
				Symbol = expr.Symbol,
				Desc = expr.Description,
			};
			// When the expression has no color of its own, the HEADER theme color is used.
			ThemeColor color = expr.UseColor ? expr.Color : ThemeColor.HEADER;
			symbol.Color = color.ToHexColor ();
			symbol.Scale = (int)expr.Scale.Scale;
			symbol.State = (int)expr.State;
			symbol.ErrorMessage = expr.NotFoundReason;
			return symbol;
		}

		protected PriceData PreparePriceUpdate (ChartExpression expr)
		{
			PriceData priceUpd = new PriceData () {
				Symbol = expr.Symbol,
				Price = expr.Price.DoubleValue,
			};
			// Same color fallback as PrepareSymbolUpdate.
			ThemeColor color = expr.UseColor ? expr.Color : ThemeColor.HEADER;
			priceUpd.Color = color.ToHexColor ();
			return priceUpd;
		}

		/// <summary>
		/// Bar indices, bar width and times come from layer 0 only. The NoNaN variants are chosen
		/// by TSE alone, without the IsMultipleLayerOrNaN test used in PrepareLayerUpdate.
		/// </summary>
		protected ChartTableData PrepareChartTableUpdate (UpdateFlag flag)
		{
			ChartTableData tableData = new ChartTableData ();
			ChartLayerViewModel layer = chart.Layer (0);
			IList<DateTime> times = null;
			tableData.Type = (int)flag;
			tableData.BarWidth = layer.BarWidth;

			if (layer.EnableTSE) {
				tableData.RefBar = layer.RefBarNoNaN;
				tableData.CurBar = layer.CurBarNoNaN;
				tableData.ChgBar = layer.ChgBarNoNaN;
				times = layer.TimeArrayNoNaN;
			} else {
				tableData.RefBar = layer.RefBar;
				tableData.CurBar = layer.CurBar;
				tableData.ChgBar = layer.ChgBar;
				times = layer.TimeArray;
			}

			int chgBar = tableData.ChgBar;
			// Unlike the layer update, the whole time series is sent from index 0. It is sent only
			// when chgBar is below the number of times.
			if (times != null && chgBar < times.Count) {
				if (tableData.TimeSeries != null) {
					tableData.TimeSeries.Clear ();
					tableData.TimeSeries = null;
				}
				tableData.TimeSeries = new List<double> ();
				for (int i = 0; i < times.Count; ++i) {
					DateTime dt = times [i];
					tableData.TimeSeries.Add (dt.ToTimestamp ());
				}
			}

			for (int layerindex = 0; layerindex < chart.Layers.Count; layerindex++) {
				foreach (ChartPanelViewModel panel in chart.Layer(layerindex).Panels) {
					int panelIndex = chart.Layer(layerindex).Panels.IndexOf (panel);
					foreach (StudyGroup studyGrp in panel.StudyGroups) {
						int groupScale = (int)studyGrp.Expression.Scale.Scale;

						foreach (SelreVel.Studies.Study studyStream in studyGrp.Studies) {
							int studyIndex = studyGrp.Studies.IndexOf (studyStream);
							// The template is queried by panel and study index. A study with no
							// field list contributes nothing.
							List<ChartTableFieldTemplate> fieldList = chart.Template.GetFieldList (panelIndex, studyIndex);
							if (fieldList != null) {
								int scale = 2;
								if (studyStream.Scale != null) {
									scale = (int)studyStream.Scale.Scale;
								}
								// Here the cap is applied after adding 3, so the result is at most
								// 8. Study 2 and group 6 give 6 + 3 = 9, capped to 8.
								scale = Math.Max (scale, groupScale) + 3;
								if (scale > 8) {
									scale = 8;
								}
								foreach (ChartTableFieldTemplate item in fieldList) {
									Object value = null;

									// A SourceType field takes the data of the line whose label
									// matches. continue skips a line whose data ends before
									// chgBar, and a later matching line replaces the value.
									if (item.Type.Equals (ChartTableFieldTemplate.FieldType.SourceType)) {
										foreach (SelreVel.Studies.StudyLine line in studyStream.Lines) {
											if (line.Label == item.LineLabel) {
												List<Object> dataset = null;
												TextLine textLine = line as TextLine;
												if (textLine != null && textLine.TextArray != null) {
													if (chgBar > textLine.TextArray.Count) {
														continue;
													}
													dataset = new List<Object> (textLine.TextArray.Count - chgBar);

													for (int j = chgBar; j < textLine.TextArray.Count; ++j) {
														StudyText studyText = textLine.TextArray [j];
														StudyTextData textData = null;
														if (studyText != null) {
															textData = new StudyTextData ();
															textData.Text = studyText.Text;
															textData.Color = studyText.Color.ToHexColor ();
															textData.IsUp = (studyText.VerticalAlignment == System.Windows.VerticalAlignment.Top) ? true : false;
															textData.Price = Math.Round (studyText.Price, scale);
															textData.Sentiment = studyText.Sentiment;
															switch (studyText.VerticalAlignment)
															{
															case System.Windows.VerticalAlignment.Top:
																textData.Signal = SignalFlag.SELL;
																break;
															case System.Windows.VerticalAlignment.Bottom:
																textData.Signal = SignalFlag.BUY;
																break;
															case System.Windows.VerticalAlignment.Center:
																textData.Signal = SignalFlag.SUSPECT;
																break;
															}
														}
														dataset.Add (textData);
													}
												} else if (line.DataArray != null) {
													if (chgBar >= line.DataArray.Count) {
														continue;
													}
													dataset = new List<Object> (line.DataArray.Count - chgBar);

													for (int j = chgBar; j < line.DataArray.Count; ++j) {
														double val = line.DataArray [j];
														if (double.IsNaN (val)) {
															val = GAP;
														} else {
															val = Math.Round (val, scale);
														}
														dataset.Add (val);
													}
												}
												value = dataset;
											}
										}
									} else if (!flag.Equals (UpdateFlag.INSTRUMENT)) {
										if (item.Type.Equals (ChartTableFieldTemplate.FieldType.TriggerPrice)) {
											value = studyStream.TriggerPrice;
										} else if (item.Type.Equals (ChartTableFieldTemplate.FieldType.TriggerTrend)) {
											value = studyStream.TriggerTrend;
										} else if (item.Type.Equals (ChartTableFieldTemplate.FieldType.RefTime)) {
											// DateTime.MaxValue and MinValue are treated as unset,
											// and the field is then omitted.
											DateTime refTime = chart.Layer (layerindex).BarWindow.RefBarTime;
											if (refTime != DateTime.MaxValue && refTime != DateTime.MinValue)
												value = refTime.ToTimestamp ();
										} else if (item.Type.Equals (ChartTableFieldTemplate.FieldType.TradingTime)) {
											DateTime tradingTime = chart.Layer (layerindex).IntradayTradingDate;
											if (tradingTime != DateTime.MaxValue && tradingTime != DateTime.MinValue)
												value = tradingTime.ToTimestamp ();							
										} else if (item.Type.Equals (ChartTableFieldTemplate.FieldType.NextOpeningTime)) {
											DateTime nextOpenTime = chart.Layer (layerindex).IntradayNextOpeningTime;
											if (nextOpenTime != DateTime.MaxValue && nextOpenTime != DateTime.MinValue)
												value = nextOpenTime.ToTimestamp ();
										} else if (item.Type.Equals (ChartTableFieldTemplate.FieldType.ScaleType)) {
											if (studyGrp.Expression != null && studyGrp.Expression.Scale != null) {
												value = (int)studyGrp.Expression.Scale.Scale;
											} else {
												// Scale type falls back to 2 when the group has no
												// expression scale.
												value = 2;
											}
										}
									}

									// Values are grouped per expression symbol. Dictionary.Add
									// throws if the same field name is added twice for one symbol.
									if (value != null) {
										Dictionary<string, object> sourceType;
										if (!tableData.SymbolList.TryGetValue (studyGrp.Expression.Symbol, out sourceType)) {
											sourceType = new Dictionary<string, object> ();
											tableData.SymbolList.Add (studyGrp.Expression.Symbol, sourceType);
										}
										sourceType.Add (item.FieldName, value);
									}
								}
							}
						}
					}
				}
			}
			
			return tableData;
		}
       

		public MTABBarData PrepareBarDayFromMTAB ()
		{
			this.Chart.Layer(0);
			return null;
		}
	}
}
