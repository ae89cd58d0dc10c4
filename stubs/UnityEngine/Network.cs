// Stand-in for the Unity engine's legacy networking, over TCP on this machine: a server listens
// on its port, clients connect to a host's address and port, and RPCs travel as JSON lines.
// Incoming messages are handled on the main thread after the frame's Updates, and wait while a
// level load is pending.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;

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

        public override string ToString()
        {
            return ipAddress + ":" + port;
        }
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

        /// <summary>All runs here at once and goes to the others; a client's Others and All reach the other clients through the server.</summary>
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (mode == RPCMode.All || (mode == RPCMode.Server && Network.isServer)) Network.Invoke(name, args);
            if (Network.isServer && mode != RPCMode.Server) Network.SendToClients(name, mode, args, null);
            if (Network.isClient) Network.SendToServer(name, mode, args);
        }
    }

    public static class Network
    {
        private class Connection
        {
            public TcpClient client;
            public StreamWriter writer;
            public NetworkPlayer player;
            public bool saidBye;
        }

        private static readonly ConcurrentQueue<Action> incoming = new ConcurrentQueue<Action>();
        private static readonly List<Connection> clients = new List<Connection>();
        private static TcpListener listener;
        private static Connection server;

        public static bool isServer { get; private set; }
        public static bool isClient { get; private set; }
        public static int maxConnections { get; private set; }
        public static NetworkPlayer player { get; private set; }

        public static NetworkPlayer[] connections
        {
            get { return isClient ? new[] { server.player } : clients.Select(c => c.player).ToArray(); }
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            try
            {
                // Unity's server listens on every network interface and can use NAT punch-through;
                // this stub listens only on loopback and ignores useNat.
                listener = new TcpListener(IPAddress.Loopback, listenPort);
                listener.Start();
            }
            catch (SocketException)
            {
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            isServer = true;
            // Unity refuses clients beyond this limit; here the value is only stored, and Accept
            // takes any number of clients.
            maxConnections = connections;
            player = new NetworkPlayer { ipAddress = "127.0.0.1", port = listenPort };
            var own = listener;
            new Thread(() => Accept(own)) { IsBackground = true }.Start();
            incoming.Enqueue(() => Broadcast("OnServerInitialized"));
            return NetworkConnectionError.NoError;
        }

        private static void Accept(TcpListener own)
        {
            while (true)
            {
                TcpClient client;
                try { client = own.AcceptTcpClient(); }
                catch (Exception) { return; }
                var end = (IPEndPoint)client.Client.RemoteEndPoint;
                var c = Open(client, new NetworkPlayer { ipAddress = end.Address.ToString(), port = end.Port });
                incoming.Enqueue(() =>
                {
                    if (own != listener) return;
                    clients.Add(c);
                    Broadcast("OnPlayerConnected", c.player);
                });
                Read(c, own);
            }
        }

        public static NetworkConnectionError Connect(HostData host)
        {
            var client = new TcpClient();
            try
            {
                client.Connect(host.ip[0], host.port);
            }
            catch (SocketException)
            {
                incoming.Enqueue(() => Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed));
                return NetworkConnectionError.ConnectionFailed;
            }
            var c = Open(client, new NetworkPlayer { ipAddress = host.ip[0], port = host.port });
            server = c;
            incoming.Enqueue(() =>
            {
                isClient = true;
                Broadcast("OnConnectedToServer");
            });
            Read(c, null);
            return NetworkConnectionError.NoError;
        }

        private static Connection Open(TcpClient client, NetworkPlayer player)
        {
            return new Connection { client = client, player = player, writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
        }

        /// <summary>Reads one connection's messages into the queue until it closes.</summary>
        private static void Read(Connection c, TcpListener own)
        {
            new Thread(() =>
            {
                var reader = new StreamReader(c.client.GetStream());
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        var message = JsonNode.Parse(line);
                        if ((string)message["k"] == "bye") c.saidBye = true;
                        else incoming.Enqueue(() => Receive(c, message));
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                incoming.Enqueue(() => Closed(c, own));
            }) { IsBackground = true }.Start();
        }

        private static void Closed(Connection c, TcpListener own)
        {
            if (own != null)
            {
                if (own != listener || !clients.Remove(c)) return;
                Broadcast("OnPlayerDisconnected", c.player);
            }
            else if (c == server)
            {
                server = null;
                isClient = false;
                Broadcast("OnDisconnectedFromServer", c.saidBye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
            }
        }

        private static void Receive(Connection from, JsonNode message)
        {
            string name = (string)message["n"];
            var mode = (RPCMode)(int)message["m"];
            object[] args = message["a"].AsArray().Select(Decode).ToArray();
            if (isServer && from != server && mode != RPCMode.Server) SendToClients(name, mode, args, from);
            Invoke(name, args);
        }

        private static JsonNode Encode(object arg)
        {
            switch (arg)
            {
                case int i: return new JsonObject { ["i"] = i };
                case NetworkPlayer p: return new JsonObject { ["p"] = p.ipAddress, ["port"] = p.port };
                // Unity's RPCs also carry floats, vectors and other engine types; this stub sends
                // them as strings, so a receiving parameter of such a type fails with a logged
                // error.
                default: return new JsonObject { ["s"] = Convert.ToString(arg) };
            }
        }

        private static object Decode(JsonNode node)
        {
            if (node["i"] != null) return (int)node["i"];
            if (node["p"] != null) return new NetworkPlayer { ipAddress = (string)node["p"], port = (int)node["port"] };
            return (string)node["s"];
        }

        private static void Send(Connection c, string name, RPCMode mode, object[] args)
        {
            var message = new JsonObject { ["k"] = "rpc", ["n"] = name, ["m"] = (int)mode, ["a"] = new JsonArray(args.Select(Encode).ToArray()) };
            try { c.writer.WriteLine(message.ToJsonString()); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }

        internal static void SendToClients(string name, RPCMode mode, object[] args, object except)
        {
            foreach (var c in clients.ToList())
            {
                if (c != except) Send(c, name, mode, args);
            }
        }

        internal static void SendToServer(string name, RPCMode mode, object[] args)
        {
            Send(server, name, mode, args);
        }

        /// <summary>Calls the [RPC] method of that name on the components of the scene's network views.</summary>
        internal static void Invoke(string name, object[] args)
        {
            bool found = false;
            // Unity delivers an RPC to the one view it was sent through; this stub calls the
            // method on every network view in the scene that has it.
            foreach (var view in Engine.SceneObjects().Select(o => o.GetComponent<NetworkView>()).Where(v => v != null).ToList())
            {
                foreach (var c in view.gameObject.components.ToList())
                {
                    MethodInfo m = Engine.FindMethod(c.GetType(), name, args.Length + 1);
                    // Unity requires the [RPC] attribute in both forms; this stub calls a method
                    // ending in NetworkMessageInfo without it.
                    if (m != null && m.GetParameters().Last().ParameterType == typeof(NetworkMessageInfo))
                        found |= Engine.Send(c, name, args.Append(new NetworkMessageInfo { networkView = view }).ToArray());
                    else if (Engine.FindMethod(c.GetType(), name, args.Length)?.GetCustomAttribute<RPC>() != null)
                        found |= Engine.Send(c, name, args);
                }
            }
            if (!found) Debug.Log("RPC call failed because the function '" + name + "' does not exist in this scene");
        }

        private static void Broadcast(string message, params object[] args)
        {
            foreach (var go in Engine.SceneObjects().Where(o => o.activeInHierarchy)) go.SendMessage(message, args);
        }

        /// <summary>Handles the messages that came in, one by one, until a level load is pending.</summary>
        internal static void Poll()
        {
            while (Engine.pendingLevel == null && incoming.TryDequeue(out Action action)) action();
        }

        public static bool HavePublicAddress()
        {
            // Unity checks the machine's addresses; this stub always answers false.
            return false;
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            var c = clients.FirstOrDefault(x => x.player.Equals(target));
            if (c == null) return;
            clients.Remove(c);
            Close(c);
        }

        /// <summary>
        /// Unity removes the player's buffered RPCs here; this stub does nothing.
        /// </summary>
        public static void RemoveRPCs(NetworkPlayer player)
        {
        }

        /// <summary>
        /// Unity destroys the objects the player created through Network.Instantiate; this stub
        /// does nothing.
        /// </summary>
        public static void DestroyPlayerObjects(NetworkPlayer player)
        {
        }

        private static void Close(Connection c)
        {
            try { c.writer.WriteLine("{\"k\":\"bye\"}"); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            c.client.Close();
        }

        /// <summary>Closes every connection, saying goodbye; nothing happens while not connected.</summary>
        public static void Disconnect()
        {
            if (!isServer && !isClient && server == null) return;
            bool wasServer = isServer;
            foreach (var c in clients.ToList()) Close(c);
            clients.Clear();
            if (server != null) Close(server);
            server = null;
            listener?.Stop();
            listener = null;
            Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            isServer = isClient = false;
            if (wasServer) player = default(NetworkPlayer);
        }

        internal static void Reset()
        {
            Disconnect();
            while (incoming.TryDequeue(out _)) { }
        }
    }

    public static class MasterServer
    {
        /// <summary>Answers with OnMasterServerEvent(RegistrationSucceeded); the game's own master server keeps the list.</summary>
        public static void RegisterHost(string gameType, string gameName)
        {
            // Unity registers with a master server and can report a failure; this stub contacts
            // none and always reports success.
            foreach (var go in Engine.SceneObjects().Where(o => o.activeInHierarchy)) go.SendMessage("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
        }

        public static void UnregisterHost()
        {
        }
    }
}
