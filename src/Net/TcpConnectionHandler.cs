/*
 * Serves one client connection on its own background thread named after the connection ID. The
 * thread passes the context to the server's PerformClientConnect. IsAlive reports false once that
 * call returns, and the thread starts inside the constructor.
 */
using System.Threading;

namespace Syvidex.Net
{
	public class TcpConnectionHandler
	{
		TcpServer server;
		Thread processthread;
		TcpConnectionContext context;
		bool isalive = true;
		
		public TcpConnectionHandler(TcpServer server, TcpConnectionContext context)
		{
			this.server = server;
			this.context = context;
			processthread = new Thread(new ThreadStart(ProcessClientConnect));
			processthread.Name = "Connection #" + context.ConnectionID;
			// A background thread does not keep the process running after the foreground threads
			// end.
			processthread.IsBackground = true; // background thread
			processthread.Start();
		}
		
		private void ProcessClientConnect()
		{
			server.PerformClientConnect(context);
			// This flag is cleared only after PerformClientConnect returns normally.
			isalive = false;
		}
		
		public bool IsAlive
		{
			get
			{
				return isalive;
			}
		}
	}
}
