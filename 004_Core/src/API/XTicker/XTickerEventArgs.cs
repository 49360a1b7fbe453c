namespace SelreVel.Core.API.XTicker {
	/// <summary>
	/// This is the event argument that is sent with an XTicker update.
	/// </summary>
	public class XTickerEventArgs {

        #region Fields
        private bool success;
		private XTickerData data = null;
		#endregion Fields
		
		#region ctor
		internal XTickerEventArgs(XTickerData data) {
			this.data = data;
			this.success = true;
		}
		
		/// <summary>
		/// Leaves Success false and Data null, the shape Success describes for a rejected request.
		/// </summary>
		internal XTickerEventArgs() {
		}
		#endregion ctor
		
		#region Accessors
		/// <summary>
		/// This flag will be true if this  was sent because  
		/// of a data update that the xticker object requested, false if the 
		/// xticker request was rejected by the serever. The Data field will be null if Success 
		/// is false
		/// </summary>
		public bool Success {
			get { return success; }
		}
		
		/// <summary>
		/// is wrapped by the <see cref="XTickerEventArgs"/> object which will be sent to the listener anytime the
		/// is updated
		/// </summary>
		public XTickerData Data {
			get { return data; }
		}

		/// <summary>
		/// The id of the XTicker whose update this is, as the application registered it
		/// </summary>
		public int XTickerID { get; set; }
		#endregion Accessors


		public override string ToString() {
			// XTickerData does not override ToString, so on success this shows its type name
			// rather than field values.
			return Success ? "XTickerEventArgs info: " + Data?.ToString() : "XTickerEventArgs FAILURE";
		}
	}
}
