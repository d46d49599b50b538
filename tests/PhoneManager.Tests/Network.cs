using System.Net;
using System.Net.Sockets;

namespace PhoneManager.Tests
{
    internal static class Network
    {
        /// <summary>A loopback port that nothing listens on.</summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
