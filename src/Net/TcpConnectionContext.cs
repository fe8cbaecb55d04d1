/*
 * Pairs an accepted socket, wrapped in a new TcpConnection, with an id chosen by the caller. Both
 * are fixed at construction and can only be read.
 */
using System.Net.Sockets;

namespace Syvidex.Net
{
	public class TcpConnectionContext
	{
		int connectionid;
		TcpConnection connection;
		
		public TcpConnectionContext(Socket socket, int connectionid)
		{
			this.connectionid = connectionid;
			this.connection = new TcpConnection(socket);
		}
		
		public int ConnectionID
		{
			get
			{
				return connectionid;
			}
		}
		
		public TcpConnection Connection
		{
			get
			{
				return connection;
			}
		}
	}
}
