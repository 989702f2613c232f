// Stand-in for the maker's data-access library (built for SQL Server, which can't be had here): runs one
// stored procedure on MariaDB through MySqlConnector, with the members that UserRepository calls. Parameter
// types and sizes are left to MariaDB, which takes them from the procedure's declaration.
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Valribex.Utilities.DataAccess.Core
{
    public class DataManager : IDisposable
    {
        private readonly MySqlConnection _connection;
        private readonly MySqlCommand _command;

        public DataManager(string storedProcedureName, string connectionString)
        {
            _connection = new MySqlConnection(connectionString);
            _command = new MySqlCommand(storedProcedureName, _connection) { CommandType = CommandType.StoredProcedure };
            // MariaDB procedures have no return status; those that give one declare OUT ReturnValue.
            // A procedure gets only the parameters it declares, so the others ignore this one.
            Add("ReturnValue", SqlDbType.Int, ParameterDirection.Output);
        }

        /// <summary>
        /// The procedure's ReturnValue output, or 0 when it gives none.
        /// </summary>
        public int ReturnValue => data<int>("ReturnValue");

        public void Add(string name, SqlDbType type, int size, ParameterDirection direction, object value)
        {
            _command.Parameters.Add(new MySqlParameter(name, value ?? DBNull.Value) { Direction = direction });
        }

        public void Add(string name, SqlDbType type, ParameterDirection direction, object value)
        {
            Add(name, type, 0, direction, value);
        }

        public void Add(string name, SqlDbType type, int size, ParameterDirection direction)
        {
            Add(name, type, size, direction, null);
        }

        public void Add(string name, SqlDbType type, ParameterDirection direction)
        {
            Add(name, type, 0, direction, null);
        }

        public DbDataReader ExecuteReader(CommandBehavior behavior)
        {
            _connection.Open();
            return _command.ExecuteReader(behavior);
        }

        public int ExecuteNonQuery()
        {
            _connection.Open();
            return _command.ExecuteNonQuery();
        }

        /// <summary>
        /// The value of a parameter after the call, converted to T; NULL gives default(T).
        /// </summary>
        public T data<T>(string name)
        {
            object value = _command.Parameters[name].Value;
            return value == null || value is DBNull ? default : (T)Convert.ChangeType(value, typeof(T));
        }

        public void Dispose()
        {
            _command.Dispose();
            _connection.Dispose();
        }
    }
}
