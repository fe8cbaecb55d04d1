using System.Data.SqlClient;

namespace Syvidex.Data
{
	public delegate void DatabaseTraceEventHandler(object sender, DatabaseTraceEventArgs e);

	public delegate void DatabaseExecuteEventHandler(object sender, DatabaseExecuteEventArgs e);
}
