/*
 * Holds SQL Server connection settings as named entries in a ParamList, rendered as name=value
 * pairs separated by semicolons. Integrated security and user credentials exclude each other:
 * switching integrated security on removes User and Password, and setting a non-empty User
 * switches it off.
 */
using System;

namespace Syvidex.Data
{
    [Obsolete("Use System.Data.SqlClient.SqlConnectionStringBuilder()")]
    public class SqlConnectionParameters
    {
        private ParamList fields;

        public SqlConnectionParameters()
        {
            this.fields = new ParamList();
            this.fields.FieldSeparator = "=";
            this.fields.LineSeparator = ";";
            this.Server = "";
            this.Database = "";
            // Starts with integrated security, so a new instance carries "Integrated
            // Security"="SSPI" and no credentials.
            this.IntegratedSecurity = true;
        }

        public SqlConnectionParameters(string server, string database)
            : this()
        {
            this.Server = server;
            this.Database = database;
        }

        public SqlConnectionParameters(string server, string database,
                string user, string password)
            : this()
        {
            this.Server = server;
            this.Database = database;
            // User is set before Password because setting User can remove the Password entry; in
            // the reverse order, a password given with an empty user would be dropped.
            this.User = user;
            this.Password = password;
        }

        public string GetConnectionString()
        {
            return fields.ToString();
        }

        public override string ToString()
        {
            // Gives server\database, for example "srv\db", or just the database name when the
            // server is empty.
            string bslash = fields["Server"] == "" ? "" : "\\";
            return fields["Server"] + bslash + fields["Database"];
        }

        // * * *

        public ParamList Fields
        {
            get
            {
                return this.fields;
            }
        }

        public string Server
        {
            get
            {
                return this.fields["Server"];
            }
            set
            {
                this.fields["Server"] = value;
            }
        }

        public string Database
        {
            get
            {
                return this.fields["Database"];
            }
            set
            {
                this.fields["Database"] = value;
            }
        }

        public string User
        {
            get
            {
                return this.fields["User"];
            }
            set
            {
                this.fields["User"] = value;
                // An empty user name turns integrated security back on, which also removes the
                // User entry just written.
                this.IntegratedSecurity = (value == "");
            }
        }

        public string Password
        {
            get
            {
                return this.fields["Password"];
            }
            set
            {
                this.fields["Password"] = value;

            }
        }

        public bool IntegratedSecurity
        {
            get
            {
                // Reads true only when the entry holds exactly SSPI.
                return this.fields["Integrated Security"] == "SSPI";
            }
            set
            {
                if (value)
                {
                    this.fields["Integrated Security"] = "SSPI";
                    this.fields.Remove("User");
                    this.fields.Remove("Password");
                }
                else
                {
                    this.fields.Remove("Integrated Security");
                }
            }
        }
    }
}
