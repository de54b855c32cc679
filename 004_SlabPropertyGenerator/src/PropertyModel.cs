using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;

namespace SlabPropertyGenerator
{
    public class PropertyModel : DbContext
    {
        private ConnectionModel connectionModel;

        public PropertyModel(ConnectionModel connection) :
            base(connection.Connection.ConnectionString)
        {
            connectionModel = connection;
        }

        /// <summary>
        /// This method runs the configured query for the given inventory ID
        /// and reads the columns of the first row.
        /// </summary>
        ///
        /// <returns>
        /// Returns a dictionary of column names and values, or an "Errors"
        /// entry if the query failed
        /// </returns>
        public Dictionary<string, dynamic> GetProperties(string inventoryID)
        {
            // Only the columns of the first row are read, and no rows gives an empty dictionary. A
            // column named twice makes Add throw, so the earlier columns stay and "Errors" is
            // added.
            Dictionary<string, dynamic> properties =
                new Dictionary<string, dynamic>();

            bool wasClosed = false;

            try
            {
                wasClosed =
                    Database.Connection.State == System.Data.ConnectionState.Closed;

                // A connection that was already open is left open.
                if (wasClosed)
                {
                    Database.Connection.Open();
                }

                using SqlCommand cmd =
                    new SqlCommand(connectionModel.Query,
                        (SqlConnection)Database.Connection);
                // The query must use @inventoryID. Values longer than 10 characters are truncated
                // when sent.
                cmd.Parameters.Add("@inventoryID",
                        System.Data.SqlDbType.VarChar, 10).Value =
                    inventoryID;

                using SqlDataReader rdr = cmd.ExecuteReader();

                if (rdr.HasRows)
                {
                    rdr.Read();

                    // Fill the properties with values from the data reader
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        string item = rdr.GetName(i);
                        // SQL NULL arrives as DBNull.Value, not null.
                        dynamic value = rdr.GetValue(i);

                        properties.Add(item, value);
                    }
                }

                rdr.Close();
            }
            catch (Exception ex)
            {
                properties.Add("Errors", ex.ToString());
            }
            finally
            {
                if (wasClosed)
                {
                    Database.Connection.Close();
                }
            }

            return properties;
        }
    }
}
