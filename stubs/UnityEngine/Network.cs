// Stand-in for the Unity engine's legacy networking: declarations the scripts use. Not connected,
// this copy is neither server nor client.
using System;

namespace UnityEngine
{
    public enum RPCMode
    {
        Server,
        Others,
        All
    }

    public enum NetworkDisconnection
    {
        LostConnection,
        Disconnected
    }

    public enum NetworkConnectionError
    {
        NoError,
        CreateSocketOrThreadFailure,
        ConnectionFailed
    }

    public enum MasterServerEvent
    {
        RegistrationFailedGameName,
        RegistrationFailedGameType,
        RegistrationFailedNoServer,
        RegistrationSucceeded,
        HostListReceived
    }

    public struct NetworkPlayer
    {
        public string ipAddress;
        public int port;
    }

    public struct NetworkMessageInfo
    {
        public NetworkView networkView;
    }

    public class HostData
    {
        public string gameType;
        public string gameName;
        public string comment;
        public string guid;
        public string[] ip;
        public int port;
        public int connectedPlayers;
        public int playerLimit;
    }

    public class NetworkView : Behaviour
    {
        public NetworkPlayer owner;

        public void RPC(string name, RPCMode mode, params object[] args)
        {
        }
    }

    public static class Network
    {
        public static bool isServer { get; private set; }
        public static bool isClient { get; private set; }
        public static int maxConnections { get; private set; }
        public static NetworkPlayer player { get; private set; }

        public static NetworkPlayer[] connections
        {
            get { return new NetworkPlayer[0]; }
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            return NetworkConnectionError.CreateSocketOrThreadFailure;
        }

        public static NetworkConnectionError Connect(HostData host)
        {
            return NetworkConnectionError.ConnectionFailed;
        }

        public static bool HavePublicAddress()
        {
            return false;
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
        }

        public static void RemoveRPCs(NetworkPlayer player)
        {
        }

        public static void DestroyPlayerObjects(NetworkPlayer player)
        {
        }

        public static void Disconnect()
        {
        }

        internal static void Poll()
        {
        }
    }

    public static class MasterServer
    {
        public static void RegisterHost(string gameType, string gameName)
        {
        }

        public static void UnregisterHost()
        {
        }
    }
}
