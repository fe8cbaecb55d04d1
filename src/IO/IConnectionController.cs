/*
 * Lifecycle contract for opening, closing and querying a connection.
 */
namespace Syvidex.IO
{
	public interface IConnectionController
	{
		void Open();

		void Close();
		
		bool IsConnected { get; }
	}
}
