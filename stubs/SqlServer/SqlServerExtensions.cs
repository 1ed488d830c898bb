// Stand-in for the SQL Server provider, which can't run on these machines: UseSqlServer hands the
// connection string on to SQLite (Microsoft.EntityFrameworkCore.Sqlite), e.g. "Data Source=avm.db".
namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            return optionsBuilder.UseSqlite(connectionString);
        }
    }
}
