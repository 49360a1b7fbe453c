/*
 * Groups an ordered list of studies under one chart expression inside a panel and runs their
 * calculations against a study cache. Construction wires the expression's scale and price change
 * events to the panel, and Dispose removes those same handlers and empties the study list. Each
 * Calculate overload builds a cache from the expression, marks the group's first study on it, runs
 * one or all studies in collection order, then releases the cache. The TSE variants differ only in
 * taking a cache merged for a given layer current bar. BarsBack and BarsForward report the widest
 * history and look-ahead any study needs.
 */
using SelreVel.Charts.ViewModels;
using SelreVel.Core.API.Instruments;
using SelreVel.Studies;
using System;
using System.Linq;
using SelreVel.Windows.Media;

namespace SelreVel.Charts.Models {
	public class StudyGroup : DisplayItem, IDisposable {
		// properties
		private ChartPanelViewModel panel;
		private ChartExpression expression;
		private StudyCollection studies;
		private double percentBase;
		private bool isMaster;
	    // events
		private EventHandler scaleChanged;
		private EventHandler priceChanged;

		public StudyGroup(ChartPanelViewModel panel, ChartExpression expr, bool isMaster) : this(panel, expr) {
			this.isMaster = isMaster;
		}

		public StudyGroup(ChartPanelViewModel panel, ChartExpression expr) {
			this.panel = panel;
			expression = expr;

			this.studies = new StudyCollection();

			// The delegates are kept in fields so Dispose can unsubscribe the exact instances
			// added here.
			scaleChanged = new EventHandler(panel.OnScaleChanged);
			priceChanged = new EventHandler(panel.OnPriceChanged);
			expression.ScaleChanged += scaleChanged;
			expression.PriceChanged += priceChanged;
		}
		
		public ChartPanelViewModel Panel {
			get { return panel; }
		}
		
		public ChartExpression Expression {
			get { return expression; }
		}
		
		public StudyCollection Studies {
			get { return studies; }
		}
		
		public double PercentBase {
			get { return percentBase; }
			set { percentBase = value; }
		}

		public Study FirstStudy {
			get {
				if (studies.Count > 0) {
					return studies[0];
				}
				return null;
			}
		}

		/// <summary>
		/// Largest Delay plus Shift over all studies, never below zero; an empty group gives 0.
		/// Example: Delay 10 with Shift 2 needs 12 bars back.
		/// </summary>
		public int BarsBack {
			get {
				int barsBack = 0;
				foreach (Study study in studies) {
					int bb = study.Delay + study.Shift;
					if (bb > barsBack) {
						barsBack = bb;
					}
				}
				return barsBack;
			}
		}

		/// <summary>
		/// A negative Shift pushes data forward, so its size is added to Ahead: Ahead 3 with Shift
		/// -2 gives 5. Positive shifts add nothing here.
		/// </summary>
		public int BarsForward {
			get {
				int barsForward = 0;
				foreach (Study study in studies) {
					int bf = study.Ahead;
					if (study.Shift < 0) {
						bf -= study.Shift;
					}
					if (bf > barsForward) {
						barsForward = bf;
					}
				}
				return barsForward;
			}
		}

        public override ThemeColor DisplayColor {
            set {
                studies.DisplayColor = value;
                base.DisplayColor = value;
            }
        }

        public override bool UseDisplayColor {
            set {
                studies.UseDisplayColor = value;
                base.UseDisplayColor = value;
            }
        }

		/// <summary>
		/// After this, every Calculate overload returns without work, since expression and studies
		/// are null.
		/// </summary>
		public void Dispose() {
			// dispose the expression
			if (expression != null) {
				if (scaleChanged != null) {
					expression.ScaleChanged -= scaleChanged;
					scaleChanged = null;
				}
				if (priceChanged != null) {
					expression.PriceChanged -= priceChanged;
					priceChanged = null;
				}
				expression = null;
				panel = null;
			}
			// dispose the studies
			if (studies != null) {
				studies.Clear();
				studies = null;
			}
		}

		public void Calculate() {
			if (expression != null && expression.IsValid) {
				StudyCache cache = new StudyCacheDynamic(expression.StudyCache);
				Calculate(cache);
				cache.Release();
			}
		}
		
		/// <summary>
		/// The caller owns and releases the cache. FirstStudy is set before any study runs so each
		/// can read the group's first study from the cache.
		/// </summary>
		public void Calculate(StudyCache cache) {
			if (cache != null && studies != null && studies.Count > 0) {
				cache.FirstStudy = studies[0];
				foreach (Study study in studies) {
					{
						// NSAutoreleasepool: For use with GlibC 2.21 to prevent "unbalanced calls" crash
						study.Calculate(cache);
					}
				}
			}
		}
		
		public void Calculate(Study study) {
			// Contains being true means the list is non-empty, so studies[0] exists.
			if (expression != null && expression.IsValid && studies.Contains(study)) {
				StudyCache cache = new StudyCacheDynamic(expression.StudyCache);
				cache.FirstStudy = studies[0];
				{
					// NSAutoreleasepool: For use with GlibC 2.21 to prevent "unbalanced calls" crash
					study.Calculate(cache);
				}
				cache.Release();
			}
		}
		
		public void Calculate(int index) {
			if (expression != null && expression.IsValid && index >= 0 && index < studies.Count) {
				StudyCache cache = new StudyCacheDynamic(expression.StudyCache);
				cache.FirstStudy = studies[0];
				studies[index].Calculate(cache);
				cache.Release();
			}
		}

		/// <summary>
		/// Same flow as Calculate(), but the cache comes from the expression merged up to
		/// layerCurbar rather than a dynamic cache over its StudyCache.
		/// </summary>
		public void CalculateTSE(int layerCurbar) {
			if (expression != null && expression.IsValid) {
				StudyCache cache = expression.MergeStudyCache(layerCurbar);
				Calculate(cache);
				cache.Release();
			}
		}
		
		public void CalculateTSE(Study study, int layerCurbar) {
			if (expression != null && expression.IsValid && studies.Contains(study)) {
				StudyCache cache = expression.MergeStudyCache(layerCurbar);
				cache.FirstStudy = studies[0];
				{
					// NSAutoreleasepool: For use with GlibC 2.21 to prevent "unbalanced calls" crash
					study.Calculate(cache);
				}
				cache.Release();
			}
		}
		
		public void CalculateTSE(int index, int layerCurbar) {
			if (expression != null && expression.IsValid && index >= 0 && index < studies.Count) {
				StudyCache cache = expression.MergeStudyCache(layerCurbar);
				cache.FirstStudy = studies[0];
				studies[index].Calculate(cache);
				cache.Release();
			}
		}
	}
	
	/// <summary>
	/// StudyGroupCollection
	/// </summary>
	public class StudyGroupCollection : DisplayCollection<StudyGroup> {
		public StudyGroupCollection() {
		}
	}
}
