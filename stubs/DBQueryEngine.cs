// Stand-in for the common library's database engine (namespace Intel.SUR.Common), on Microsoft.Data.Sqlite.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Runs queries on a collector database and writes result tables to V8 output files
    /// </summary>
    public class DBQueryEngine : IDisposable
    {
        private SqliteConnection _connection;
        private SvcLogger _logger;

        public bool InitDBConnection(string path, SvcLogger logger)
        {
            _logger = logger;
            try
            {
                _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly }.ToString());
                _connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(SvcLogger.LogLevel.ERROR, "Cannot open database " + path + ": " + ex.Message);
                return false;
            }
        }

        // Columns declared DATETIME come back as DateTime, the others as SQLite gives them.
        public DataTable RetrieveTableData(string query)
        {
            try
            {
                using (SqliteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = query;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        DataTable table = new DataTable();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            bool isDateTime = string.Equals(reader.GetDataTypeName(i), "DATETIME", StringComparison.OrdinalIgnoreCase);
                            table.Columns.Add(reader.GetName(i), isDateTime ? typeof(DateTime) : typeof(object));
                        }

                        while (reader.Read())
                        {
                            DataRow row = table.NewRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                object value = reader.GetValue(i);
                                row[i] = (value is string text && table.Columns[i].DataType == typeof(DateTime)) ? DateTime.Parse(text, CultureInfo.InvariantCulture) : value;
                            }
                            table.Rows.Add(row);
                        }

                        return table;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log(SvcLogger.LogLevel.ERROR, "Query failed: " + ex.Message);
                return null;
            }
        }

        // The header comes in as the scenario name (or null) and goes out as the system GUID, then that name, each followed by the separator.
        public void GetV8RowHeader(string systemGuid, ref string header, char separator)
        {
            header = systemGuid + separator + (header == null ? "" : header + separator);
        }

        // Writes <DirectoryPath>/<FilenamePrefix>.txt: one line per row, the prefix then the fields joined by '\u0001'.
        public void logDataTableResults(LogQueryResultsConfig config, DataTable table)
        {
            File.WriteAllLines(Path.Combine(config.DirectoryPath, config.FilenamePrefix + ".txt"),
                table.Rows.Cast<DataRow>().Select(row => config.Prefix + string.Join("\u0001", row.ItemArray.Select(field => Convert.ToString(field, CultureInfo.InvariantCulture)))));
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
            }
        }
    }
}
