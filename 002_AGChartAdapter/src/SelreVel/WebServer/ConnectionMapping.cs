/*
 * Shared map from a key to the set of connection IDs open for it. A key is created with its first
 * connection and removed with its last, so Count is the number of keys that have at least one
 * connection.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelreVel.WebServer
{
    public class ConnectionMapping<T>
    {
        private readonly Dictionary<T, HashSet<string>> _connections = new Dictionary<T,HashSet<string>>();
        public int Count
        {
            get
            {
                return _connections.Count;
            }
        }

        public void Add(T key,string connectionId)
		{
			lock(_connections)
			{
				HashSet<string> connections;
				if(!_connections.TryGetValue(key,out connections))
				{
                    connections = new HashSet<string>();
					_connections.Add(key,connections);
				}
				lock(connections)
				{
					connections.Add(connectionId);
				}
			}
		}

		/// <summary>
		/// Returns a copy, so later adds or removes don't change what the caller enumerates; an
		/// unknown key gives an empty sequence, not null.
		/// </summary>
		public IEnumerable<string> GetConnections(T key)
		{
			HashSet<string> connections;
			if(_connections.TryGetValue(key,out connections))
			{
				return connections.ToArray();
			}
			return Enumerable.Empty<string>();
		}

		public void Remove(T key,string connectionId)
		{
			lock(_connections)
			{
				HashSet<string> connections;
				if(!_connections.TryGetValue(key,out connections))
				{
					return;
				}
				lock(connections)
				{
					connections.Remove(connectionId);
					if(connections.Count == 0)
					{
						_connections.Remove(key);
					}
				}
			}
		}			
	}
}
