/*
 * Wraps one TrendObject. The internal setter lets TrendViewModel.UpdateItem swap the model while
 * the wrapper keeps its place in the list.
 */
using SelreVel.TrendLines.Models;
using SelreVel.TrendLines.DataModels;

namespace SelreVel.TrendLines.ViewModels
{
	public class TrendObjectViewModel
	{
		TrendObject model;

		public TrendObjectViewModel(TrendObject model)
		{
			this.model = model;
		}

		public TrendObject TrendObject
		{
			get { return model; }
			internal set { model = value; }
		}
	}
}
