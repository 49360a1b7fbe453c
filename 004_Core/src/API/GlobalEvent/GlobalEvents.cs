using System;
using System.Collections.Generic;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.GlobalEvent
{
    /// <summary>
    /// The events of the core that anything may listen to (connection, time zones, holidays, settings...):
    /// a listener registers a delegate for an event and the delegate is run on the core's queue when it is raised.
    /// </summary>
    public class GlobalEvents
    {
        public enum EventVals
        {
            CONNECTION, CONNECTION_INFO, CONNECTION_STATUS_WINDOW, CONSOLE_MSG, GLOBAL_VARIABLES, SERVER_TIME,
            SHOW_ALERT_MSG, TIMEZONE, HOLIDAY, EXCHANGE, FEATURE_ENTITLEMENTS
        }

        private class Registration
        {
            internal object Owner;
            internal EventVals Event;
            internal DQDelegate Delegate;
        }

        private readonly CoreMain coreMain;
        private readonly List<Registration> registrations = new List<Registration>();

        internal GlobalEvents(CoreMain coreMain)
        {
            this.coreMain = coreMain;
        }

        public void Register(object owner, EventVals eventVal, DQDelegate dqDelegate)
        {
            lock (registrations)
            {
                registrations.Add(new Registration { Owner = owner, Event = eventVal, Delegate = dqDelegate });
            }
        }

        public void Deregister(object owner, EventVals eventVal)
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => ReferenceEquals(r.Owner, owner) && r.Event == eventVal);
            }
        }

        public void DeregisterAll(object owner)
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => ReferenceEquals(r.Owner, owner));
            }
        }

        /// <summary>Runs the delegates registered for the event on the core's queue, with the given parameters.</summary>
        public void RaiseEvent(EventVals eventVal, object parms)
        {
            List<Registration> targets;
            lock (registrations)
            {
                targets = registrations.FindAll(r => r.Event == eventVal);
            }
            foreach (Registration r in targets)
            {
                coreMain.CoreDQ.Enqueue(r.Delegate, r.Owner as IAspenDisposable, parms);
            }
        }
    }
}
