/*
 * Contract for running SQL text with formatting arguments, reading results and handling one manual
 * transaction; Database implements it.
 */
using System.Data;

namespace Syvidex.Data
{
	public interface IDatabase
	{
		void Open();
		
		void Close();
		
		void Execute(string statement, params object[] args);
		
		IQueryReader Query(string statement, params object[] args);
		
		IDataReader QueryReader(string statement, params object[] args);
		
		object QueryScalar(string statement, params object[] args);
		
		void BeginTransaction();
		
		void CommitTransaction();
		
		void RollbackTransaction();
	}
}
