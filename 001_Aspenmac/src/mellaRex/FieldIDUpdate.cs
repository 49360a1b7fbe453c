/*
 * Data holders: a symbol with its field IDs, and a symbol's state, last time and watched field
 * names.
 */
using System.Collections.Generic;

namespace mellaRex
{
    public class FieldIDUpdate
    {
        public string Symbol;
        public List<string> ListOfFieldID;
    }

    public class StateAndLastTimeSymbol
    {

        public string State;
        public string LastTime;
        public string[] WatchFieldNames;
    }
}
