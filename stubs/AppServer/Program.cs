// Stand-in: reemplaza el servidor de aplicaciones, que no se tiene aqui. Uso:
//   dotnet run --project stubs/AppServer -- PUERTO
// Escucha en 127.0.0.1:PUERTO hasta que se termina el proceso.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int puerto = int.Parse(args[0]);
            new ServidorAplicaciones(puerto).Start();
            Console.WriteLine("Servidor de aplicaciones (stand-in) escuchando en 127.0.0.1:" + puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
