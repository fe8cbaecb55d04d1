/*
 * Accepts TCP connections on one port from any local address and keeps a TcpConnectionHandler for
 * each. StartListen starts the listener plus two background threads. One accepts sockets and
 * numbers the connections, while the other sweeps the handler list once a second, dropping
 * handlers that are no longer alive and raising ClientDisconnect for each. Close clears the
 * listening flag under a lock and stops the listener to break the blocking accept, then joins both
 * threads before raising Stop. Both threads share the handler list and lock the list itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using Syvidex.Data;
using System.Threading;

namespace Syvidex.Net
{
    public class TcpServer
    {
        private readonly object syncroot = new object();
        private TcpListener listener;
        private List<TcpConnectionHandler> handlers;
        private Thread listenthread = null;
        private Thread reclaimthread = null;
        private bool listening;
        private bool stopcleanup;

        public event EventHandler Listen;
        public event EventHandler Stop;
        public event ExceptionHandler Exception;
        public event ClientConnectHandler ClientConnect;
        public event EventHandler ClientDisconnect;

        public TcpServer(int port)
        {
            handlers = new List<TcpConnectionHandler>();
            listener = new TcpListener(IPAddress.Any, port);
            listening = false;
            stopcleanup = true;
        }

        public void StartListen()
        {
            listener.Start();

            // start listening thread
            listening = true;
            listenthread = new Thread(new ThreadStart(ThreadProcListen));
            listenthread.Name = "ListenThread";
            listenthread.IsBackground = true;
            listenthread.Start();

            // start cleanup thread
            stopcleanup = false;
            reclaimthread = new Thread(new ThreadStart(ThreadProcCleanup));
            reclaimthread.Name = "ReclaimThread";
            reclaimthread.IsBackground = true;
            reclaimthread.Start();


            if (Listen != null) Listen(this, new EventArgs());
        }

        public void Close()
        {
            lock (syncroot)
            {
                // Only the first call after StartListen gets past this point; repeated Close calls
                // return here, so the threads are joined once.
                if (!listening) return;
                listening = false;
            }

            listener.Stop(); // <-- will cause the thread to get out of the endless loop
            listenthread.Join(); // wait for listenthread to finish.
            listenthread = null;

            // The cleanup loop checks this flag only between one-second sleeps, so the Join below
            // can wait about a second.
            stopcleanup = true;
            reclaimthread.Join();
            reclaimthread = null;

            if (Stop != null) Stop(this, new EventArgs());
        }

        internal void PerformClientConnect(TcpConnectionContext context)
        {
            if (ClientConnect != null) ClientConnect(this, context);
        }

        private void ThreadProcListen()
        {
            // This is a local counter, so ids restart each time StartListen runs, and the first
            // client gets 1.
            int connectionid = 0;

            while (listening)
            {
                try
                {
                    Socket socket = listener.AcceptSocket();
                    TcpConnectionContext context = new TcpConnectionContext(socket, ++connectionid);
                    lock (handlers)
                    {
                        handlers.Add(new TcpConnectionHandler(this, context));
                    }
                }
                catch(Exception ex)
                {
                    // Either the client disconnected or 
                    // someone closed the socket.
                    // Break out here.
                    if (Exception != null) Exception(this, ex);
                    // Any exception ends the accept loop, including the one AcceptSocket throws
                    // when Close stops the listener; the Exception event fires before the thread
                    // exits.
                    break;
                }
            }
        }

        private void ThreadProcCleanup()
        {
            while (!stopcleanup)
            {
                int i;
                lock (handlers)
                {
                    // Walking backwards lets RemoveAt run inside the loop without skipping the
                    // next item.
                    for (i = handlers.Count - 1; i >= 0; i--)
                    {
                        if (!handlers[i].IsAlive)
                        {
                            handlers.RemoveAt(i);
                            if (ClientDisconnect != null) ClientDisconnect(this, new EventArgs());
                        }
                    }
                }
                Thread.Sleep(1000);
            }
        }

        public bool IsListening
        {
            get { lock(syncroot) { return listening; } }
        }
    }
}
