using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmRcontBD.Tests
{
    /// <summary>
    /// La conexion caida (Stop y Start del servidor), la respuesta que llega despues del timeout y
    /// el canal cerrado por Dispose.
    /// </summary>
    public class ReconexionTests : ConServidor
    {
        /// <summary>
        /// Stop closes every open connection but keeps the SQLite database, and Start listens again
        /// on the same port, so the client's session is gone while its rows remain.
        /// </summary>
        private void CaerConexion()
        {
            servidor.Stop();
            servidor.Start();
        }

        /// <summary>
        /// El servidor hace el trabajo y responde a los 2 s; el canal actual espera 0,5 s.
        /// </summary>
        private void RespuestaTardia()
        {
            // The delay is read before each reply on every connection and applies until a test
            // sets it back to zero.
            servidor.RetrasoRespuesta = TimeSpan.FromSeconds(2);
            // The private field com holds the WCF channel; cutting its OperationTimeout to 500 ms
            // against a 2 s delay makes each call fail on the client after the server has already
            // run it.
            object canal = typeof(KNmRcont).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rcont);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromMilliseconds(500);
        }

        [Fact]
        public void AS_GetRecords_y_EjecutarSQL_ReconectanYDevuelvenLosDatos()
        {
            Login("usuario", out _);
            Sql("INSERT INTO PROGRAMAS VALUES ('NOMINA', 'ruta')");
            object parametros = DBNull.Value, owner = null;

            CaerConexion();
            Assert.Equal(new object[] { new object[] { "NOMINA", "ruta" } }, rcont.AS_GetRecords("PROGRAMAS", -1, out _, 0, null, ref parametros, ref owner));

            CaerConexion();
            Assert.Equal(new object[] { new object[] { "ruta" } }, Sql("SELECT RUTA FROM PROGRAMAS"));
        }

        [Fact]
        public void AS_ApplyUpdates_y_EjecutarSQL_TrasUnTimeout_NoReenvianLosCambios()
        {
            Login("usuario", out _);
            object owner = null;

            RespuestaTardia();
            COMException err = Assert.Throws<COMException>(() => rcont.AS_ApplyUpdates("PROGRAMAS", new object[] { new object[] { "NOMINA", "ruta" } }, 0, out _, ref owner));
            Assert.EndsWith(Inactividad, err.Message);
            servidor.RetrasoRespuesta = TimeSpan.Zero;
            // Exactly one row shows that the timed-out insert ran once on the server and was not
            // sent again.
            Assert.Single(Sql("SELECT * FROM PROGRAMAS"));

            RespuestaTardia();
            err = Assert.Throws<COMException>(() => Sql("INSERT INTO PROGRAMAS VALUES ('NOMINA', 'ruta')"));
            Assert.EndsWith(Inactividad, err.Message);
            servidor.RetrasoRespuesta = TimeSpan.Zero;
            // Two rows, one from each timed-out call; a resent insert would leave more.
            Assert.Equal(2, Sql("SELECT * FROM PROGRAMAS").Length);
        }

        [Fact]
        public void Generic_NoReconecta()
        {
            Login("usuario", out _);

            CaerConexion();
            // Unlike AS_GetRecords and EjecutarSQL, Generic is expected to give up with the
            // inactivity message after a drop.
            COMException err = Assert.Throws<COMException>(() => rcont.Generic(new object[] { 1 }, out _));
            Assert.EndsWith(Inactividad, err.Message);
        }

        [Fact]
        public void Reconexion_ConLoginRechazado_LanzaElErrorDelServidor()
        {
            Assert.Equal(1, Login("", out _));

            CaerConexion();
            COMException err = Assert.Throws<COMException>(() => rcont.AS_GetProviderNames());
            Assert.Equal("Usuario y clave son obligatorios", err.Message);
        }

        [Fact]
        public void TrasDispose_UnaLlamadaFalla()
        {
            Login("usuario", out _);

            rcont.Dispose();
            Assert.Throws<COMException>(() => rcont.Generic(new object[] { 1 }, out _));
        }
    }
}
