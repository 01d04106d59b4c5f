using System;
using System.Net;
using System.Net.Sockets;
using AppServer;
using KNmRcontBD;

namespace KNmRcontBD.Tests
{
    /// <summary>
    /// Cada prueba arranca su propio servidor de aplicaciones (stand-in) en un puerto libre y un
    /// KNmRcont conectado a el con Set_Appserver("localhost", puerto) y un login, como lo hace un
    /// cliente COM.
    /// </summary>
    public abstract class ConServidor : IDisposable
    {
        public const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        protected readonly ServidorAplicaciones servidor;
        protected readonly KNmRcont rcont = new KNmRcont();

        protected ConServidor()
        {
            int puerto = PuertoLibre();
            servidor = new ServidorAplicaciones(puerto);
            servidor.Start();
            rcont.Set_Appserver("localhost", puerto.ToString());
        }

        public static int PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return puerto;
        }

        protected int Login(string usuario, out string error)
        {
            return rcont.ProgramLogin(new object[] { usuario, "clave" }, out _, out error);
        }

        protected object[] Sql(string sql, params object[] valores)
        {
            object[] datos = new object[valores.Length + 1];
            datos[0] = sql;
            valores.CopyTo(datos, 1);
            rcont.EjecutarSQL(datos, out object salida, out _);
            return (object[])salida;
        }

        public void Dispose()
        {
            servidor.Stop();
        }
    }
}
