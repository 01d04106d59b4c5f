// Ejemplo: hace la parte del cliente COM (que no se tiene aqui) con KNmRcont. Uso:
//   dotnet run --project example -- HOST PUERTO USUARIO CLAVE "SQL" [VALOR ...]
using System;
using System.Linq;
using KNmRcontBD;

namespace Ejemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmRcont rcont = new KNmRcont();
            try
            {
                rcont.Set_Appserver(args[0], args[1]);
                // ProgramLogin devuelve 0 tambien tras un error de comunicacion: se lee el texto del error.
                string error;
                if (rcont.ProgramLogin(new object[] { args[2], args[3] }, out _, out error) != 0 || error != "")
                {
                    Console.WriteLine("Login fallido: " + error);
                    return 1;
                }

                object salida;
                int res = rcont.EjecutarSQL(args.Skip(4).ToArray<object>(), out salida, out error);
                Console.WriteLine("Resultado: " + res);
                Console.WriteLine("Error: " + error);
                foreach (object[] fila in (object[])salida ?? new object[0])
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
                return 0;
            }
            finally
            {
                rcont.Dispose();
            }
        }
    }
}
