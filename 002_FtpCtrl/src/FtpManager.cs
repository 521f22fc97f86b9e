using System.Collections.Concurrent;
using System.Reflection;
using FtpCtrl.Config;
using FtpCtrl.Internal;

namespace FtpCtrl;

/// <summary>
/// Provides static methods for managing multiple FTP client instances.
/// </summary>
public static class FtpManager
{
    #region Var & Props

    /// <summary>
    /// Keys are client IDs; values are added only under syncInstance, but Remove takes entries out
    /// without that lock.
    /// </summary>
    private static readonly ConcurrentDictionary<string, FtpClient> _instances = new();
    private static readonly object syncInstance = new(),
                                   syncRemoved = new(),
                                   syncSelect = new(),
                                   syncSelected = new();
    /// <summary>
    /// The name and the instance change together under syncSelect; readers should take that lock to
    /// see a matching pair.
    /// </summary>
    private static string _selectedClient;
    private static FtpClient _selectedInstance;

    /// <summary>
    /// Gets the version of FtpCtrl.
    /// </summary>
    public static Version Version => Assembly.GetExecutingAssembly().GetName().Version;

    #endregion

    #region Events
    private static event ClientRemovedEventHandler _removed;

    /// <summary>
    /// Occurs when a client has been removed from <see cref="FtpManager"/>.
    /// </summary>
    public static event ClientRemovedEventHandler Removed
    {
        add
        {
            // Custom accessors let Destroy and the raise paths share this lock with add and
            // remove.
            lock (syncRemoved) _removed += value;
        }
        remove
        {
            lock (syncRemoved)
            {
                if (_removed != null)
                {
                    _removed -= value;
                }
            }
        }
    }

    private static event ClientSelectedEventHandler _selected;

    /// <summary>
    /// Occurs when the client-selection changed.
    /// </summary>
    public static event ClientSelectedEventHandler Selected
    {
        add
        {
            lock (syncSelected) _selected += value;
        }
        remove
        {
            lock (syncSelected)
            {
                if (_selected != null)
                {
                    _selected -= value;
                }
            }
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Destroy all client data and history and removes all clients. 
    /// <para>*Note: Make sure to don't block the Event Thread! Raised events in this method will be dispatched and
    /// their event handlers wait for execution.*</para>
    /// </summary>
    /// <returns><see cref="true"/> on success, <see cref="false"/> on fail.</returns>
    public static bool Destroy()
    {
        // Deselecting first raises Selected with an empty ID while handlers are still attached,
        // before Destroy clears them.
        Select(); // Deselect

        lock (syncInstance)
        {
            if (!_instances.IsEmpty)
            {
                foreach (var pair in _instances)
                {
                    pair.Value.Dispose();
                    // Each removal is announced after the client is disposed, so handlers see an
                    // ID whose client is already torn down.
                    lock (syncRemoved) _removed?.Invoke(null, new ClientRemovedEventArgs(pair.Value.ID));
                }
                // The dictionary is cleared only after the loop, so handlers that run during the
                // loop can still look clients up.
                _instances.Clear();

                // All subscribers are dropped, so callers must resubscribe after a Destroy.
                lock (syncRemoved) _removed = null;
                lock (syncSelected) _selected = null;

                // Returns false when nothing was registered, even though the deselect above has
                // already run.
                return _instances.IsEmpty;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an already registered client instance (if selected).
    /// </summary>
    /// <returns>An <see cref="IFtpClient"/> object with selected client data on success, 
    /// <see cref="null"/> on fail.</returns>
    public static IFtpClient Instance()
    {
        // Returns null when nothing is selected.
        lock (syncSelect) return _selectedInstance;
    }

    /// <summary>
    /// Returns a client instance by it's unique <paramref name="client"/> ID 
    /// (use <see cref="null"/> to access the currently selected client).
    /// </summary>
    /// <param name="client">The registered client's unique ID.</param>
    /// <returns>An <see cref="IFtpClient"/> object with this client data on success, <see cref="null"/> on fail.
    /// </returns>
    public static IFtpClient Instance(string client)
    {
        lock (syncInstance)
        {
            if (!string.IsNullOrEmpty(client))
            {
                if (_instances.TryGetValue(client, out FtpClient cl))
                    return cl;

                // An unknown non-empty ID is registered on the spot as a bare client, so this
                // lookup never returns null for such IDs.
                return _instances.AddOrUpdate(client, new FtpClient(client), (k, v) => { return v; });
            }
            else return client == null ? _selectedInstance : null;
        }
    }

    /// <summary>
    /// Registers a new FTP client to <see cref="FtpManager"/>.
    /// </summary>
    /// <param name="clientID">The FTP client ID.</param>
    /// <returns>An <see cref="IFtpClient"/> object on success, <see cref="null"/> on fail.</returns>
    public static IFtpClient Register(string clientID)
    {
        if (string.IsNullOrEmpty(clientID))
            throw ExFactory.ArgumentNull("clientID", typeof(ServerConfig));

        lock (syncInstance)
        {
            int i = 1;
            string clientName = clientID;

            // A taken ID gets the first free numeric suffix, e.g. "srv" taken gives "srv-1", then
            // "srv-2".
            while (_instances.ContainsKey(clientName))
            {
                clientName = $"{clientID}-{i}";
                i += 1;
            }

            // Under the lock the name is known to be free, so the update lambda only guards the
            // add.
            return _instances.AddOrUpdate(clientName, new FtpClient(clientName), (k, v) => { return v; });
        }
    }

    /// <summary>
    /// Registers a new FTP client based on the specified <paramref name="cfg"/> to <see cref="FtpManager"/>.
    /// </summary>
    /// <param name="cfg">The initialization config.</param>
    /// <returns>An <see cref="IFtpClient"/> object on success, <see cref="null"/> on fail.</returns>
    public static IFtpClient Register(ServerConfig cfg)
    {
        if (cfg == null)
            throw ExFactory.ArgumentNull("cfg", typeof(ServerConfig));

        lock (syncInstance)
        {
            int i = 1;
            // The config's host is the base name, so several configs for one host become "host",
            // "host-1", and so on.
            string clientName = cfg.Host;

            while (_instances.ContainsKey(clientName))
            {
                clientName = $"{cfg.Host}-{i}";
                i += 1;
            }

            return _instances.AddOrUpdate(clientName, new FtpClient(clientName, cfg), (k, v) => { return v; });
        }
    }

    /// <summary>
    /// Removes a client from <see cref="FtpManager"/> by the specified <paramref name="client"/>.
    /// </summary>
    /// <param name="client">The client's registered name.</param>
    /// <returns><see cref="true"/> on success, <see cref="false"/> on fail.</returns>
    public static bool Remove(string client)
    {
        // TryRemove runs outside syncInstance, so it can interleave with Register or Destroy.
        if (!string.IsNullOrEmpty(client) && _instances.TryRemove(client, out FtpClient cl))
        {
            cl.Dispose();

            lock (syncSelect)
            {
                if (_selectedClient == client)
                {
                    _selectedClient = null;
                    _selectedInstance = null;
                }
            }

            // Raised without syncRemoved, unlike in Destroy.
            _removed?.Invoke(null, new ClientRemovedEventArgs(client));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Resets client selection (if any client is selected).
    /// </summary>
    public static void Select()
    {
        lock (syncSelect)
        {
            _selectedClient = null;
            _selectedInstance = null;

            // Raised on every call, even when nothing was selected before.
            _selected?.Invoke(null, new ClientSelectedEventArgs(string.Empty));
        }
    }

    /// <summary>
    /// Selects a registered client by it's unique <paramref name="client"/> ID. 
    /// Use <see langword="null"/> as parameter to select nothing.
    /// </summary>
    /// <param name="client">The registered client's unique ID.</param>
    public static void Select(string client)
    {
        lock (syncSelect)
        {
            // A null argument always raises the event again; reselecting the same ID raises
            // nothing.
            if (client == null || client != _selectedClient)
            {
                // An empty string, like an ID that is not registered, is treated as null and clears
                // the selection.
                _selectedClient = !string.IsNullOrEmpty(client) && _instances.TryGetValue(client, out _selectedInstance) ? client : null;
                if (_selectedClient == null) _selectedInstance = null;

                _selected?.Invoke(null, new ClientSelectedEventArgs(_selectedClient ?? string.Empty));
            }
        }
    }
    #endregion
}
