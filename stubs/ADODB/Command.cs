// Replaces the ADODB COM library (Microsoft ActiveX Data Objects): Command and its positional (?) parameters,
// handed on to System.Data.OleDb on the command's connection.
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace ADODB
{
    public class Command
    {
        public Connection ActiveConnection { get; set; }
        public string CommandText { get; set; }
        public Parameters Parameters { get; } = new Parameters();

        public Parameter CreateParameter(string Name = "", DataTypeEnum Type = 0, ParameterDirectionEnum Direction = ParameterDirectionEnum.adParamInput, int Size = 0, object Value = null)
        {
            return new Parameter(Name, Type, Direction, Size, Value);
        }

        /// <summary>
        /// Unlike ADO, which returns a Recordset and lets the Parameters array replace parameter
        /// values, this stub returns nothing, ignores that array and Options, and always runs the
        /// command as a non-query.
        /// </summary>
        public void Execute(out object RecordsAffected, ref object Parameters, int Options = -1)
        {
            using OleDbCommand cmd = ToOleDb();
            RecordsAffected = cmd.ExecuteNonQuery();
        }

        // The OleDb command for this text and these parameters, on the active connection.
        internal OleDbCommand ToOleDb()
        {
            OleDbCommand cmd = ActiveConnection.NewCommand(CommandText);
            foreach (Parameter p in Parameters.List)
            {
                OleDbParameter op = new OleDbParameter(p.Name, (OleDbType)p.Type, p.Size);
                op.Direction = (System.Data.ParameterDirection)p.Direction;
                op.Value = p.Value ?? DBNull.Value;
                cmd.Parameters.Add(op);
            }
            return cmd;
        }
    }

    public class CommandClass : Command
    {
    }

    public class Parameter
    {
        internal readonly string Name;
        internal readonly DataTypeEnum Type;
        internal readonly ParameterDirectionEnum Direction;
        internal readonly int Size;
        internal readonly object Value;

        internal Parameter(string name, DataTypeEnum type, ParameterDirectionEnum direction, int size, object value)
        {
            Name = name;
            Type = type;
            Direction = direction;
            Size = size;
            Value = value;
        }
    }

    public class Parameters
    {
        internal readonly List<Parameter> List = new List<Parameter>();

        public void Append(object Object)
        {
            List.Add((Parameter)Object);
        }
    }
}
