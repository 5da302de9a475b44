namespace SylaVia
{
    public sealed class TargetDatabaseInfo
    {
        public DatabaseKind DbKind;
        public string Host;
        public string DbName;
        public string ConnectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetDatabaseInfo"/> class.
        /// </summary>
        /// <param name="dbKind">Kind of the database.</param>
        /// <param name="host">The host.</param>
        /// <param name="dbName">Name of the database.</param>
        public TargetDatabaseInfo(DatabaseKind dbKind, string host, string dbName)
        {
            DbKind = dbKind;
            Host = host;
            DbName = dbName;
            ConnectionString = DbKind == DatabaseKind.MSSQL
                ? $@"Data Source={this.Host}; Initial Catalog={this.DbName}_DB; User Id={this.DbName}_web_user; Password=PLACEHOLDER_PASSWORD; Provider=SqlOleDb"
                : $@"Provider=OraOLEDB.Oracle;Data Source={this.Host};User Id={this.DbName}_web_user;Password=PLACEHOLDER_PASSWORD;";
        }
    }
}
