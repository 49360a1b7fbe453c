using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SelreVel.Windows.Media
{
    /// <summary>
    /// Dynamic resource manager class. Holds multiple resource <see cref="Theme">Themes</see> and allows the
    /// user to easily switch between the stored themes.
    /// </summary>
    public static class ThemeManager
    {

        #region [  Private Members  ]
        private static Dictionary<string, Theme> _themes;

        private static Theme _currentTheme;

        /// <summary>
        /// Only the delegate object is held weakly. A handler created inline and stored nowhere
        /// else can be collected and stop firing while its target is still alive.
        /// </summary>
        private static List<WeakReference> _themeChangedHandlers;
        #endregion



        #region [  Constructors  ]
        static ThemeManager()
        {
            _themes = new Dictionary<string, Theme>();
            // CurrentTheme starts as an unregistered default theme rather than null.
            _currentTheme = new Theme();

            _themeChangedHandlers = new List<WeakReference>();
        }
        #endregion


        #region [  Public Methods  ]
        /// <summary>
        /// Gets or sets the instance of the current active <see cref="Theme"/>.
        /// </summary>
        public static Theme CurrentTheme
        {
            get
            {
                return _currentTheme;
            }
            set
            {
                // This compares references, bypassing any equality overload on Theme. Assigning
                // the same instance raises nothing, while assigning null does raise the event.
                if ((object)_currentTheme != (object)value)
                {
                    _currentTheme = value;
                    // Handlers run synchronously before the setter returns, and the new theme is
                    // already stored. An exception from one handler reaches the caller and skips
                    // the handlers after it.
                    CallWeakReferenceHandlers(_themeChangedHandlers);
                }
            }
        }

        /// <summary>
        /// Registers a <see cref="Theme"/> with the specified name. If a theme with the specified name 
        /// already exists then the new theme object is ignored.
        /// </summary>
        /// <param name="name">The key for the theme object.</param>
        /// <param name="theme">The <see cref="Theme"/> instace.</param>
        public static void RegisterTheme(string name, Theme theme)
        {
            // The first registration wins, and a later theme under the same name is dropped
            // without notice. A null name throws from the dictionary.
            if (!_themes.ContainsKey(name))
            {
                _themes.Add(name, theme);
            }
        }

        /// <summary>
        /// Returns the Theme by the specified name.
        /// </summary>
        /// <param name="name">Key for the desired theme that was previously registered.</param>
        /// <returns>The registered Theme object.</returns>
        public static Theme GetTheme(string name)
        {
            Theme theme = null;
            if (_themes.TryGetValue(name, out theme))
            {
                return theme;
            }
            return null;
        }

        /// <summary>
        /// Makes the registered theme into the active theme. Equivalent to calling CurrentTheme = GetTheme(name);
        /// </summary>
        /// <param name="name">Key for the desired theme that was previously registered.</param>
        public static void SetTheme(string name)
        {
            Theme theme = null;
            // An unknown name leaves the current theme unchanged and raises no event.
            if (_themes.TryGetValue(name, out theme))
            {
                CurrentTheme = theme;
            }
        }
        #endregion



        #region [  Event  ]
        internal static void AddWeakReferenceHandler(ref List<WeakReference> handlers, EventHandler handler)
        {
            // Duplicates are kept, so a handler added twice runs twice per change.
            handlers.Add(new WeakReference(handler));
        }

        internal static void CallWeakReferenceHandlers(List<WeakReference> handlers)
        {
            if (handlers != null)
            {
                // Take a snapshot of the handlers before we call out to them since the handlers
                // could cause the array to be modified while we are reading it.

                EventHandler[] callees = new EventHandler[handlers.Count];
                int count = 0;

                // Walking backwards lets RemoveAt drop dead entries without shifting indices still
                // to be visited. It also reverses the call order: handlers added A then B are
                // called B then A.
                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    WeakReference reference = handlers[i];
                    EventHandler resultHandler = reference.Target as EventHandler;
                    if (resultHandler == null)
                    {
                        // Clean up old handlers that have been collected
                        handlers.RemoveAt(i);
                    }
                    else
                    {
                        callees[count] = resultHandler;
                        count++;
                    }
                }

                // Call the handlers that we snapshotted
                for (int i = 0; i < count; i++)
                {
                    EventHandler handler = callees[i];
                    // The sender is always null, so handlers must read ThemeManager.CurrentTheme
                    // to learn the new theme.
                    handler(null, EventArgs.Empty);
                }
            }
        }

        internal static void RemoveWeakReferenceHandler(List<WeakReference> handlers, EventHandler handler)
        {
            if (handlers != null)
            {
                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    WeakReference reference = handlers[i];
                    EventHandler existingHandler = reference.Target as EventHandler;
                    // Delegate equality compares target and method, so an equal but separate
                    // delegate instance also matches. Every matching entry is removed, not just
                    // one.
                    if ((existingHandler == null) || (existingHandler == handler))
                    {
                        // Clean up old handlers that have been collected
                        // in addition to the handler that is to be removed.
                        handlers.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the current theme is changed.
        /// </summary>
        public static event EventHandler CurrentThemeChanged
        {
            add
            {
                // This locks on the list itself, which is created once in the static constructor
                // and never replaced.
                lock (_themeChangedHandlers)
                {
                    AddWeakReferenceHandler(ref _themeChangedHandlers, value);
                }
            }
            remove
            {
                lock (_themeChangedHandlers)
                {
                    RemoveWeakReferenceHandler(_themeChangedHandlers, value);
                }
            }
        }
        #endregion
    }
}
