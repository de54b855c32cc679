/*
 * Holds SQL Server connection settings and a property query, raising PropertyChanged so a bound
 * window can update. The parameterless constructor loads every value from application settings,
 * while the other constructors copy fields from another model or from an open DbConnection without
 * notifying. The Connection property turns the fields into a SqlConnectionStringBuilder, whose
 * connection string PropertyModel passes to its base context. Use wraps that context in a using
 * block around a callback. Equality and hashing compare the name, server, catalog, username and
 * password, but not the query.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace SlabPropertyGenerator
{
    public class ConnectionModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The parameterless constructor replaces these initial values through RefreshProperties,
        /// and the copying constructors overwrite them.
        /// </summary>
        private string server = ".\\SlabsmithSQL";
        private string catalog = "SlabProperties";
        private string username = "sa";
        private string password = "<password>";
        /// <summary>
        /// ToString returns this and equality compares it, yet the parameterless constructor leaves
        /// it null unless BuildDefaultConnectionName is called.
        /// </summary>
        private string connectionName;
        private string query;

        public event System.ComponentModel.PropertyChangedEventHandler
            PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(
                        propertyName));
            }
        }

        /// <summary>
        /// Assigns and notifies only when object.Equals reports a change, so setting Server to its
        /// current value raises nothing and returns false.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage,
            T value, [CallerMemberName] String propertyName = null)
        {
            if (object.Equals(storage, value)) return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public string Server
        {
            get { return server; }
            set { SetProperty(ref server, value); }
        }

        public string Catalog
        {
            get { return catalog; }
            set { SetProperty(ref catalog, value); }
        }

        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public string Query
        {
            get { return query; }
            set { SetProperty(ref query, value); }
        }

        public void BuildDefaultConnectionName()
        {
            // Writes the field without notification; a server of ".\SlabsmithSQL" and a catalog of
            // "SlabProperties" give ".\SlabsmithSQL\SlabProperties".
            connectionName = $"{server}\\{catalog}";
        }

        public ConnectionModel()
        {
            RefreshProperties();
        }

        public void RefreshProperties()
        {
            // Goes through the setters, so bound controls hear about each value that changed.
            Server = Properties.Settings.Default.Server;
            Catalog = Properties.Settings.Default.Database;
            Username = Properties.Settings.Default.Username;
            Password = Properties.Settings.Default.Password;
            Query = Properties.Settings.Default.Query;
        }

        public ConnectionModel(ConnectionModel cloneFrom, string name = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                // A null, empty or whitespace name falls back to the source's server\catalog.
                name = $"{cloneFrom.server}\\{cloneFrom.catalog}";
            }

            connectionName = name;
            // Copies the backing fields directly, so no PropertyChanged is raised and the settings
            // file is not read.
            server = cloneFrom.server;
            catalog = cloneFrom.catalog;
            username = cloneFrom.username;
            password = cloneFrom.password;
            query = cloneFrom.query;
        }

        public ConnectionModel(DbConnection connection)
        {
            connectionName = $"{connection.DataSource}\\{connection.Database}";
            server = connection.DataSource;
            catalog = connection.Database;
            username = string.Empty;
            password = string.Empty;
            query = string.Empty;
        }

        public override string ToString()
        {
            return connectionName;
        }

        public override bool Equals(object obj)
        {
            ConnectionModel model = obj as ConnectionModel;

            if (model == null)
            {
                return false;
            }

            // Query is left out, so models that differ only in query compare equal; GetHashCode
            // XORs the same five fields, with null treated as empty.
            return connectionName == model.connectionName &&
                   server == model.server && catalog == model.catalog &&
                   username == model.username && password == model.password;
        }

        public override int GetHashCode()
        {
            return (connectionName ?? string.Empty).GetHashCode() ^
                   (server ?? string.Empty).GetHashCode() ^
                   (catalog ?? string.Empty).GetHashCode() ^
                   (username ?? string.Empty).GetHashCode() ^
                   (password ?? string.Empty).GetHashCode();
        }

        [System.Xml.Serialization.XmlIgnore]
        public SqlConnectionStringBuilder Connection
        {
            get
            {
                SqlConnectionStringBuilder connection =
                    new SqlConnectionStringBuilder();

                connection.MultipleActiveResultSets = true;

                // A non-empty username selects SQL authentication, and a null or empty one
                // switches to integrated security, which leaves the password unused.
                if (!string.IsNullOrEmpty(username))
                {
                    connection.UserID = username;
                    connection.Password = password;
                    connection.IntegratedSecurity = false;
                }
                else
                {
                    connection.IntegratedSecurity = true;
                }

                if (catalog != null)
                {
                    connection.InitialCatalog = catalog;
                }

                connection.PersistSecurityInfo = false;
                connection.Pooling = true;
                // Trims leading and trailing backslashes and stores the result back in the field,
                // so reading Connection can change Server without notification; "\host\" becomes
                // "host".
                server = server.Trim('\\');
                connection.DataSource = server;

                return connection;
            }

            set
            {
                // Leaves connectionName and query unchanged and raises no notifications.
                server = value.DataSource;
                username = value.UserID;
                password = value.Password;
                catalog = value.InitialCatalog;
            }
        }

        public void Use(System.Action<PropertyModel> function)
        {
            using (var context = new PropertyModel(this))
            {
                function(context);
            }
        }
    }
}
