/*
 * Points a KNmRcont at a port that PuertoLibre has just released, so every connection attempt is
 * refused, and checks how each method reports that failure.
 */
using System.Runtime.InteropServices;
using KNmRcontBD;
using Xunit;

namespace KNmRcontBD.Tests
{
    /// <summary>
    /// Los caminos de error de KNmRcont cuando en el puerto no escucha nadie.
    /// </summary>
    public class SinServidorTests
    {
        private static KNmRcont Conectar()
        {
            KNmRcont rcont = new KNmRcont();
            rcont.Set_Appserver("localhost", ConServidor.PuertoLibre().ToString());
            return rcont;
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroConElError()
        {
            KNmRcont rcont = Conectar();

            int res = rcont.ProgramLogin(new object[] { "usuario", "clave" }, out object salida, out string error);

            // The login reports the failure only through the error text, which holds the endpoint
            // address; the return value and the output are both 0, so callers must check the text.
            Assert.Equal(0, res);
            Assert.Equal(0, salida);
            Assert.Contains("net.tcp://localhost:", error);
        }

        [Fact]
        public void Generic_y_BuscarFechaServidor_SinServidor_LanzanCOMException()
        {
            KNmRcont rcont = Conectar();

            COMException generic = Assert.Throws<COMException>(() => rcont.Generic(new object[] { 1 }, out _));
            COMException fecha = Assert.Throws<COMException>(() => rcont.BuscarFechaServidor());

            // Each message is a System.ServiceModel exception type name followed by the inactivity
            // text, joined directly for Generic and with two spaces for BuscarFechaServidor.
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception" + ConServidor.Inactividad + "$", generic.Message);
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception  " + ConServidor.Inactividad + "$", fecha.Message);
        }
    }
}
