using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRcontBD.Tests
{
    /// <summary>
    /// La conexion caida (Stop y Start del servidor) y el canal cerrado por Dispose.
    /// </summary>
    public class ReconexionTests : ConServidor
    {
        private void CaerConexion()
        {
            servidor.Stop();
            servidor.Start();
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
        public void Generic_NoReconecta()
        {
            Login("usuario", out _);

            CaerConexion();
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
