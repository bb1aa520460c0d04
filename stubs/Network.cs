// Stand-in for Unity's built-in networking: Network joins two copies of the game on this machine over
// a TCP socket, and NetworkView.RPC calls an [RPC] method here, on the other copy, or both.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine {
    public enum RPCMode { Others, OthersBuffered, All, AllBuffered }

    public struct NetworkViewID {
        public int id;
    }

    public static class Network {
        public static bool isServer;
        public static bool isClient;

        private record Call( int view, string method, object[] args );

        private static TcpListener listener;
        private static readonly List<BinaryWriter> peers = new List<BinaryWriter>();
        private static readonly List<Call> buffered = new List<Call>();
        private static readonly ConcurrentQueue<Call> arrived = new ConcurrentQueue<Call>();

        // When the port is taken, this copy stays unconnected.
        public static void InitializeServer( int connections, int listenPort, bool useNat ) {
            // Listens on loopback only and ignores connections and useNat, and no
            // OnServerInitialized or OnPlayerConnected message is sent. Unity accepts remote
            // players up to that count and sends those messages.
            listener = new TcpListener( IPAddress.Loopback, listenPort );
            try {
                listener.Start();
            }
            catch( SocketException e ) {
                Debug.Log( "InitializeServer failed: " + e.Message );
                return;
            }
            isServer = true;
            TcpListener l = listener;
            new Thread( () => {
                try {
                    while( true ) {
                        Join( l.AcceptTcpClient() );
                    }
                }
                catch( SocketException ) { }
            } ) { IsBackground = true }.Start();
        }

        // Joins the server at IP; when none listens there, this copy stays unconnected.
        public static void Connect( string IP, int remotePort ) {
            try {
                // Connects synchronously and sends no OnConnectedToServer message. In Unity the
                // connection completes later and that message reports it.
                Join( new TcpClient( IP, remotePort ) );
                isClient = true;
            }
            catch( SocketException e ) {
                Debug.Log( "Connect failed: " + e.Message );
            }
        }

        public static void Disconnect() {
            listener?.Stop();
            lock( peers ) {
                foreach( BinaryWriter peer in peers ) {
                    peer.Dispose();
                }
                peers.Clear();
                buffered.Clear();
            }
            arrived.Clear();
            isServer = isClient = false;
        }

        // Every call is in group 0 here.
        public static void RemoveRPCsInGroup( int group ) {
            lock( peers ) {
                buffered.Clear();
            }
        }

        // A peer that joins gets the buffered calls first.
        private static void Join( TcpClient client ) {
            BinaryWriter writer = new BinaryWriter( client.GetStream() );
            lock( peers ) {
                peers.Add( writer );
                foreach( Call call in buffered ) {
                    Write( writer, call );
                }
            }
            new Thread( () => Read( new BinaryReader( client.GetStream() ), writer ) ) { IsBackground = true }.Start();
        }

        private static void Read( BinaryReader reader, BinaryWriter writer ) {
            try {
                while( true ) {
                    int view = reader.ReadInt32();
                    string method = reader.ReadString();
                    object[] args = new object[reader.ReadInt32()];
                    for( int i = 0; i < args.Length; i++ ) {
                        args[i] = reader.ReadBoolean() ? new NetworkViewID { id = reader.ReadInt32() } : reader.ReadString();
                    }
                    arrived.Enqueue( new Call( view, method, args ) );
                }
            }
            catch( IOException ) { }
            catch( System.ObjectDisposedException ) { }
            lock( peers ) {
                peers.Remove( writer );
            }
        }

        private static void Write( BinaryWriter writer, Call call ) {
            writer.Write( call.view );
            writer.Write( call.method );
            writer.Write( call.args.Length );
            foreach( object arg in call.args ) {
                writer.Write( arg is NetworkViewID );
                if( arg is NetworkViewID id ) {
                    writer.Write( id.id );
                }
                else {
                    // Only NetworkViewID and string arguments are carried, and any other type
                    // throws here. Unity's RPC also carries types such as int, float and Vector3.
                    writer.Write( (string)arg );
                }
            }
            writer.Flush();
        }

        internal static void Send( int view, string method, object[] args, bool buffer ) {
            Call call = new Call( view, method, args );
            lock( peers ) {
                if( buffer ) {
                    buffered.Add( call );
                }
                foreach( BinaryWriter peer in peers ) {
                    Write( peer, call );
                }
            }
        }

        // Calls that arrived run on the main thread at the start of the frame.
        internal static void Dispatch() {
            while( arrived.TryDequeue( out Call call ) ) {
                NetworkView view = NetworkView.Find( new NetworkViewID { id = call.view } );
                if( view ) {
                    view.gameObject.Broadcast( call.method, call.args );
                }
            }
        }
    }

    public class NetworkView : Behaviour {
        // View ids are given in creation order, anew at each level load, so both copies agree.
        private static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();

        public NetworkViewID viewID;

        public NetworkView() {
            viewID.id = views.Count + 1;
            views[viewID.id] = this;
        }

        internal static void Clear() => views.Clear();

        public static NetworkView Find( NetworkViewID viewID ) => views.GetValueOrDefault( viewID.id );

        public void RPC( string name, RPCMode mode, params object[] args ) {
            if( mode == RPCMode.All || mode == RPCMode.AllBuffered ) {
                gameObject.Broadcast( name, args );
            }
            Network.Send( viewID.id, name, args, mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered );
        }
    }
}
