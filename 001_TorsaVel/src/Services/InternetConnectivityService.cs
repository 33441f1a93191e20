/*
 * Wraps the MAUI static connectivity feed. The constructor subscribes to
 * Connectivity.ConnectivityChanged, and each change is re-raised from this instance's own event
 * with this service as sender.
 */
using Microsoft.Maui.Networking;

namespace TorsaVel.Services
{
    public class InternetConnectivityService
    {
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// True only for full internet access; ConstrainedInternet, Local, None and Unknown all
        /// give false.
        /// </summary>
        public bool IsConnected => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

        public InternetConnectivityService()
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ConnectivityChanged?.Invoke(this, e);
        }

        // Unsubscribe to prevent memory leaks
        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }
    }
}
