namespace SelreVel.Core.API.Main {
    /// <summary>
    /// This class defines the constants used to specify the client product type.  This information
    /// is distributed to the servers via the CoreMain initialization procedure and through the ProductOption asapmsg.
    /// </summary>
    public sealed class ProductType {
		public static ProductType WebClient = new ProductType("WC");
		public static ProductType FreeClient = new ProductType("FC");
		public static ProductType OfficeAddin = new ProductType("OA");
		public static ProductType ExtensionService = new ProductType("ES");
		public static ProductType Workstation = new ProductType("WS");

		private string abbreviation;

		/// <summary>
		/// The constructor is private, so only the five instances above exist and they can be
		/// compared by reference.
		/// </summary>
		private ProductType(string abbreviation) {
			this.abbreviation = abbreviation;
		}

		public string Abbreviation {
			get {
				return abbreviation;
			}
		}

		/// <summary>
		/// Returns the abbreviation, the code the servers receive.
		/// </summary>
		override public string ToString() {
			return abbreviation;
		}
	}
}
