using System;
using System.Runtime.InteropServices;
using KNmRcontBD;
using Xunit;

namespace KNmRcontBD.Tests
{
    /// <summary>
    /// Un trabajo de KNmRcont por prueba, contra el servidor de aplicaciones (stand-in).
    /// </summary>
    public class TrabajosTests : ConServidor
    {
        public TrabajosTests()
        {
            // If the login fails the constructor throws and every test here fails; the third row
            // has a NULL name for the null cases.
            Assert.Equal(0, Login("usuario", out _));
            Sql("CREATE TABLE CLIENTES(ID, NOMBRE)");
            Sql("INSERT INTO CLIENTES VALUES (1, 'Ana'), (2, 'Luis'), (3, NULL)");
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuario_oRechazaElUsuarioVacio()
        {
            Assert.Equal(0, rcont.ProgramLogin(new object[] { "usuario", "clave" }, out object salida, out string error));
            Assert.Equal(new object[] { "usuario" }, salida);
            Assert.Equal("", error);

            Assert.Equal(1, rcont.ProgramLogin(new object[] { "", "clave" }, out _, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilas_oElErrorDeLaBase()
        {
            Assert.Equal(0, rcont.EjecutarSQL(new object[] { "SELECT NOMBRE FROM CLIENTES WHERE ID >= @p1", 2 }, out object salida, out string error));
            Assert.Equal(new object[] { new object[] { "Luis" }, new object[] { null } }, salida);
            Assert.Equal("", error);

            Assert.Equal(1, rcont.EjecutarSQL(new object[] { "SELECT * FROM NOEXISTE" }, out _, out error));
            // A database error is returned as result 1 with SQLite's message in the error text,
            // not thrown.
            Assert.Contains("no such table: NOEXISTE", error);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLasTablas()
        {
            Assert.Equal(new object[] { "SALIDAS", "PROGRAMAS", "CLIENTES" }, rcont.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_RespetaCountYCommandText()
        {
            object parametros = DBNull.Value, owner = null;

            object todas = rcont.AS_GetRecords("CLIENTES", 2, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, todas);
            // Count 2 stops the reader after two rows; the DBNull Params comes back as an empty
            // string.
            Assert.Equal("", parametros);

            parametros = new object[] { 2 };
            object filtradas = rcont.AS_GetRecords("CLIENTES", -1, out recs, 0, "SELECT ID FROM CLIENTES WHERE ID > @p1", ref parametros, ref owner);
            Assert.Equal(1, recs);
            // Count -1 means no limit and CommandText replaces the table query, so with @p1 = 2
            // only id 3 is left.
            Assert.Equal(new object[] { new object[] { 3L } }, filtradas);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaLasFilas_yDevuelveDBNullSinErrores()
        {
            object owner = null;
            object res = rcont.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 4, "Eva" } }, 0, out int errores, ref owner);

            Assert.Equal(DBNull.Value, res);
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { "Eva" } }, Sql("SELECT NOMBRE FROM CLIENTES WHERE ID = 4"));
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            object owner = null;
            Assert.Equal(new object[] { "ID", "NOMBRE" }, rcont.AS_GetParams("CLIENTES", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFilaDeLaClave()
        {
            object owner = null;
            Assert.Equal(new object[] { 2L, "Luis" }, rcont.AS_RowRequest("CLIENTES", 2, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadasEnParams()
        {
            object parametros = new object[] { "Ana" }, owner = null;
            rcont.AS_Execute("CLIENTES", "DELETE FROM CLIENTES WHERE NOMBRE = @p1", ref parametros, ref owner);

            // Params comes back holding the affected-row count; Convert.ToInt64 makes the check
            // independent of its numeric type, and 3 - 1 leaves 2 rows.
            Assert.Equal(1L, Convert.ToInt64(parametros));
            Assert.Equal(2, Sql("SELECT * FROM CLIENTES").Length);
        }

        [Fact]
        public void AS_DataRequest_ConDBNull_EnviaUnArregloVacio()
        {
            Assert.Equal(new object[] { "" }, rcont.AS_DataRequest("CLIENTES", DBNull.Value));
        }

        [Fact]
        public void Generic_ConDBNull_EnviaUnArregloVacio()
        {
            Assert.Equal(1, rcont.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            // Server and test share a clock, so the one-minute window only has to allow for the
            // round trip.
            Assert.InRange(rcont.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_FijaLaEmpresaDeLaSesion()
        {
            rcont.AsignaEmpresa(new object[] { "E01" });
            // The company is kept in the session's service object and bound as @empresa in every
            // later command on the same connection.
            Assert.Equal(new object[] { new object[] { "E01" } }, Sql("SELECT @empresa"));
        }

        [Fact]
        public void ActualizarSalidas_RegistraElPrograma()
        {
            rcont.ActualizarSalidas("NOMINA");
            Assert.Equal(new object[] { new object[] { "NOMINA" } }, Sql("SELECT CODIGO FROM SALIDAS"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLaRutaDeCadaPrograma()
        {
            Sql("INSERT INTO PROGRAMAS VALUES (@p1, @p2)", "NOMINA", "C:\\Programas\\Nomina.exe");
            rcont.BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "", "", "", out object salida);
            // A program with no row in PROGRAMAS gets an empty string, keeping one path per
            // requested code in the same order.
            Assert.Equal(new object[] { "C:\\Programas\\Nomina.exe", "" }, salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveLosItemsRecibidos()
        {
            Assert.Equal(3, rcont.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void ErrorDelServicio_LlegaComoCOMExceptionConSuMensaje()
        {
            object parametros = DBNull.Value, owner = null;
            COMException err = Assert.Throws<COMException>(() => rcont.AS_GetRecords("NOEXISTE", -1, out _, 0, null, ref parametros, ref owner));
            Assert.Equal("SQLite Error 1: 'no such table: NOEXISTE'.", err.Message);
        }
    }
}
