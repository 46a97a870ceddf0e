// Stand-in for the framework the library is built on: its filter parser and its SQL Server data
// manager. No SQL Server can be had, so DmDbSql runs the given SQL, unchanged but for DATEPART, on an
// in-memory SQLite table (tbl + entity name) filled with the stored rows of its entity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FenviTec.Publisher.Common;
using FenviTec.Publisher.Data.DataInterfaces;
using FenviTec.Publisher.Data.DataManagers;
using Mono.Data.Sqlite;

namespace FenviTec.Publisher.Data
{
    public class DmBase
    {
        /// <summary>
        /// Turns "PersonID=5 and RFID=A1" into arguments typed as the child's fields (values in the
        /// current culture); null when there is no filter.
        /// </summary>
        public static List<Argument> ParseFilterExpressions<T, TChild>(string filterExpressions)
        {
            if (string.IsNullOrWhiteSpace(filterExpressions))
            {
                return null;
            }
            List<Argument> args = new List<Argument>();
            foreach (string term in Regex.Split(filterExpressions, @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                int equals = term.IndexOf('=');
                string name = term.Substring(0, equals).Trim();
                Type type = typeof(TChild).GetProperty(name).PropertyType;
                args.Add(new Argument(name, Convert.ChangeType(term.Substring(equals + 1).Trim(), type, CultureInfo.CurrentCulture)));
            }
            return args;
        }
    }

    public class DmDbSql<T, TChild> : DmBase
        where T : class, IEntityCollection<TChild>, new()
        where TChild : class, IEntity, new()
    {
        private static readonly Dictionary<string, string> DateParts = new Dictionary<string, string> { { "yyyy", "%Y" }, { "mm", "%m" }, { "dd", "%d" }, { "hh", "%H" } };
        private readonly string _idColumnName;

        /// <param name="idColumnName">The table's name for the ID column, such as "TransactionID".</param>
        public DmDbSql(string idColumnName)
        {
            _idColumnName = idColumnName;
        }

        /// <summary>
        /// "[Name] = @Name" for each argument, joined by the operator.
        /// </summary>
        public string GetSqlParamArgs(List<Argument> args, string joinOperator, bool bracketNames)
        {
            return string.Join(" " + joinOperator + " ", args.Select(a => string.Format(bracketNames ? "[{0}] = @{0}" : "{0} = @{0}", a.Name)));
        }

        /// <summary>
        /// Runs the SQL with the arguments as parameters and maps each result column onto the
        /// field of the same name.
        /// </summary>
        public List<TResult> SelectChildrenByExpression<TResult>(string sql, List<Argument> args) where TResult : new()
        {
            List<TResult> results = new List<TResult>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                FillTable(connection);
                sql = Regex.Replace(sql, @"DATEPART\((\w+),\s*(\w+)\)", m => "strftime('" + DateParts[m.Groups[1].Value] + "', " + m.Groups[2].Value + ")");
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    foreach (Argument arg in args ?? new List<Argument>())
                    {
                        command.Parameters.AddWithValue("@" + arg.Name, ToSqlValue(arg.Value));
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            TResult result = new TResult();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                PropertyInfo property = typeof(TResult).GetProperty(reader.GetName(i) == _idColumnName ? "ID" : reader.GetName(i));
                                object value = reader.GetValue(i);
                                if (value != DBNull.Value)
                                {
                                    property.SetValue(result, property.PropertyType == typeof(DateTime) ? DateTime.Parse((string)value, CultureInfo.InvariantCulture) : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                                }
                            }
                            results.Add(result);
                        }
                    }
                }
            }
            return results;
        }

        private void FillTable(SqliteConnection connection)
        {
            PropertyInfo[] properties = typeof(TChild).GetProperties().Where(p => !p.Name.EndsWith("Specified")).ToArray();
            string[] columns = properties.Select(p => p.Name == "ID" ? _idColumnName : p.Name).ToArray();
            string table = "tbl" + EmBase<T, TChild>.EntityName;
            using (SqliteCommand command = new SqliteCommand("CREATE TABLE " + table + " ([" + string.Join("], [", columns) + "])", connection))
            {
                command.ExecuteNonQuery();
            }
            using (SqliteCommand command = new SqliteCommand("INSERT INTO " + table + " VALUES (@" + string.Join(", @", columns) + ")", connection))
            {
                foreach (TChild child in new EmBase<T, TChild>().SelectChildrenByFilterExpressions(null).Items)
                {
                    command.Parameters.Clear();
                    for (int i = 0; i < properties.Length; i++)
                    {
                        command.Parameters.AddWithValue("@" + columns[i], ToSqlValue(properties[i].GetValue(child)));
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Dates as sortable text that strftime reads, decimals as reals.
        /// </summary>
        private static object ToSqlValue(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            }
            return value is decimal ? (object)Convert.ToDouble(value) : value;
        }
    }
}
