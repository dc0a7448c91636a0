/*
 * Server, database name and login credentials for one database connection.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class DatabaseConnection {
		public string Server { get; set; }
		public string Database { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
	}
}
