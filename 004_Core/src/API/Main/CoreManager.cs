using SelreVel.Core.API.Util;
using SelreVel.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelreVel.Core.API.Main {

	/// <summary>
	/// Manages a collection of <see cref="CoreMain"/> singletons indexed by an arbitrary key. The <see cref="AddCore"/> method
	/// provides a quick way to add or fetch a new <see cref="CoreMain"/>, ensuring initialization has taken place.
	/// </summary>
	/// <example>
	/// CoreManager cm = CoreManager.Instance;
	/// CoreMain chartCore = cm.AddCore("ChartObjects");
	/// CoreMain researchCore = cm.AddCore("ResearchObjects");
	/// </example>
	public class CoreManager : IAspenDisposable {
		/// <summary>
		/// The one and only CoreManager per CoreMain instance is accessed through <see cref="Instance"/>.
		/// </summary>
		public static readonly CoreManager Instance = new CoreManager();

		private CoreMain _primaryCore;

		private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Keys match by their Equals and GetHashCode. A null key makes Dictionary throw
		/// ArgumentNullException.
		/// </summary>
		private Dictionary<Object, CoreMain> _cores = new Dictionary<Object, CoreMain>();

		private CoreManager() {
		}

		/// <summary>
		/// Returns an intialized <see cref="CoreMain"/> instance. If one already exists under the given key, it is
		/// returned. If not, a new one is created and enqueued for initiaization. 
		/// </summary>
		/// <remarks>
		/// <para><see cref="InitComplete"/> may be polled to block until initialization has completed.</para>
		/// <para>Although <see cref="AddCore"/> can be used to construct the primary <see cref="CoreMain"/> object,
		/// users should use the <see cref="UberMgr.CoreMain"/> property instead.</para>
		/// </remarks>
		/// <param name="key">an arbitrary object to reference the core instance.</param>
		/// <param name="DQ">the DQ to use for this instance. If null, a new one will be created.</param>
		/// <returns>an initialized <see cref="CoreMain"/> instance</returns>
		public CoreMain AddCore(Object key, DelegateQueue DQ = null) {
			CoreMain core = null;

			if (!_cores.TryGetValue(key, out core)) {
				core = new CoreMain(false, DQ);
				// Init runs later on the core's own DQ, so the returned core may not be
				// initialized yet. A repeated key returns the existing core and does not queue
				// Init again.
				core.CoreDQ.Enqueue(Init, this, core);
				_cores.Add(key, core);
			}

			return core;
		}

		/// <summary>
		/// The given key will no longer work to fetch the <see cref="CoreMain"/> by <see cref="AddCore"/>
		/// </summary>
		/// <param name="key">key provided to <see cref="AddCore"/></param>
		public void RemoveCore(Object key) {
			CoreMain core = null;

			if (_cores.TryGetValue(key, out core)) {
				// The core is only unmapped, not disposed. A later AddCore with the same key
				// builds a new one.
				_cores.Remove(key);
			}
		}

		private void Init(IAspenDisposable sender, Object parms) {
			try {
				CoreMain core = (CoreMain) parms;
				core.Init();
				core.InitComplete = true;
			} catch (Exception ex) {
				// Failures are logged and swallowed, leaving InitComplete false, so a caller
				// polling it never sees it set by this path.
				log.Error("Can't init:", ex);
			}
		}

		/// <summary>
		/// The singleton is static and lasts for the process. IsDisposed always reports false and
		/// Dispose does nothing.
		/// </summary>
		public bool IsDisposed {
			get {
				return false;
			}
		}

		public void Dispose()
        {

        }
	}

}
