// Stand-in: reemplaza el servicio del servidor de aplicaciones, que no se tiene aqui. Atiende
// IKNmRcontWCF sobre una base SQLite en memoria: los valores de SQL son @p1, @p2, ... en el orden
// dado y la empresa de la sesion es @empresa en todas las sentencias.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmRcontBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class ServicioKNmRcont : IKNmRcontWCF
    {
        #region "Atributos"

        private readonly SqliteConnection baseDatos;
        private object empresa;

        #endregion

        public ServicioKNmRcont(SqliteConnection baseDatos)
        {
            this.baseDatos = baseDatos;
        }

        #region "Base de datos"

        public static SqliteConnection CrearBaseDatos()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (SqliteCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = "CREATE TABLE SALIDAS(CODIGO, FECHA); CREATE TABLE PROGRAMAS(CODIGO, RUTA)";
                comando.ExecuteNonQuery();
            }
            return conexion;
        }

        private SqliteCommand Comando(string sql, object[] valores)
        {
            SqliteCommand comando = baseDatos.CreateCommand();
            comando.CommandText = sql;
            comando.Parameters.AddWithValue("@empresa", empresa ?? DBNull.Value);
            for (int i = 0; valores != null && i < valores.Length; i++)
            {
                comando.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
            }
            return comando;
        }

        /// <summary>
        /// Las filas de la consulta, a lo sumo maximo (-1: todas); cada fila es un object[].
        /// </summary>
        private object[] Consultar(string sql, object[] valores, int maximo)
        {
            lock (baseDatos)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    List<object> filas = new List<object>();
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        for (int i = 0; i < fila.Length; i++)
                        {
                            fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                        }
                        filas.Add(fila);
                    }
                    return filas.ToArray();
                }
            }
        }

        private int Ejecutar(string sql, object[] valores)
        {
            lock (baseDatos)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                {
                    return comando.ExecuteNonQuery();
                }
            }
        }

        private object[] Columnas(string tabla)
        {
            lock (baseDatos)
            {
                using (SqliteCommand comando = Comando("SELECT * FROM " + tabla, null))
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
                }
            }
        }

        #endregion

        #region "Servicios"

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                string valores = string.Join(", ", Enumerable.Range(1, fila.Length).Select(i => "@p" + i));
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + valores + ")", fila);
                }
                catch (SqliteException err)
                {
                    errores.Add(err.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return Consultar("SELECT name FROM sqlite_master WHERE type = 'table'", null, -1).Select(fila => ((object[])fila)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] filas = Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = @p1", new[] { Row }, 1);
            return filas.Length == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(CommandText, Params as object[]);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = null;
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            pDataOUT = new[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS (CODIGO, FECHA) VALUES (@p1, @p2)", new object[] { pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo =>
            {
                object[] filas = Consultar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", new[] { codigo }, 1);
                return filas.Length == 0 ? "" : ((object[])filas[0])[0];
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException err)
            {
                pDataOUT = null;
                pStError = err.Message;
                return 1;
            }
        }

        #endregion
    }
}
