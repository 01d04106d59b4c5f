// Stand-in: reemplaza el servidor de aplicaciones, que no se tiene aqui. Atiende el contrato
// IKNmRcontWCF como lo envia NetTcpBinding sin seguridad: los registros de .NET Message Framing
// (modo duplex, con sesion) y los mensajes del codificador binario de sesion de WCF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRcontBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class ServidorAplicaciones
    {
        #region "Atributos"

        private readonly int puerto;
        private readonly SqliteConnection baseDatos = ServicioKNmRcont.CrearBaseDatos();
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private TcpListener listener;

        /// <summary>
        /// Espera antes de enviar cada respuesta, con el trabajo ya hecho: las pruebas la usan para
        /// que la respuesta llegue despues del timeout del cliente.
        /// </summary>
        public TimeSpan RetrasoRespuesta { get; set; }

        #endregion

        public ServidorAplicaciones(int puerto)
        {
            this.puerto = puerto;
        }

        #region "Metodos"

        public void Start()
        {
            TcpListener actual = new TcpListener(IPAddress.Loopback, puerto);
            actual.Start();
            listener = actual;
            new Thread(() => Aceptar(actual)) { IsBackground = true }.Start();
        }

        /**
          * Metodo : Stop
          * Indica : Cierra el listener y todas las conexiones abiertas; la base de datos se conserva
        */
        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                foreach (TcpClient cliente in conexiones)
                {
                    cliente.Close();
                }
                conexiones.Clear();
            }
        }

        private void Aceptar(TcpListener actual)
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = actual.AcceptTcpClient();
                    lock (conexiones)
                    {
                        conexiones.Add(cliente);
                    }
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop cerro el listener.
            }
        }

        /**
          * Metodo : Atender
          * Indica : Una conexion es una sesion: un objeto de servicio y un codificador de sesion
        */
        private void Atender(TcpClient cliente)
        {
            try
            {
                Stream red = cliente.GetStream();
                int registro;
                // Preambulo: version, modo, via y codificacion conocida, hasta el fin de preambulo.
                while ((registro = red.ReadByte()) != 0x0C)
                {
                    if (registro == 0x00) LeerBytes(red, 2);
                    else if (registro == 0x01 || registro == 0x03) LeerBytes(red, 1);
                    else if (registro == 0x02) LeerBytes(red, LeerTamano(red));
                    else return;
                }
                red.WriteByte(0x0B);

                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                ServicioKNmRcont servicio = new ServicioKNmRcont(baseDatos);
                while ((registro = red.ReadByte()) == 0x06)
                {
                    byte[] datos = LeerBytes(red, LeerTamano(red));
                    Message respuesta = Despachar(servicio, codificador.ReadMessage(new ArraySegment<byte>(datos), buffers));
                    Thread.Sleep(RetrasoRespuesta);
                    ArraySegment<byte> salida = codificador.WriteMessage(respuesta, int.MaxValue, buffers);
                    red.WriteByte(0x06);
                    EscribirTamano(red, salida.Count);
                    red.Write(salida.Array, salida.Offset, salida.Count);
                    buffers.ReturnBuffer(salida.Array);
                }
                if (registro == 0x07)
                {
                    red.WriteByte(0x07);
                }
            }
            catch (IOException)
            {
                // La conexion se cerro (el cliente o Stop).
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                cliente.Close();
                lock (conexiones)
                {
                    conexiones.Remove(cliente);
                }
            }
        }

        /**
          * Metodo : Despachar
          * Indica : Llama el metodo de IKNmRcontWCF cuya Action trae el mensaje y arma la respuesta,
          *          o un fault con el mensaje de la excepcion del servicio
        */
        private static Message Despachar(ServicioKNmRcont servicio, Message peticion)
        {
            MethodInfo metodo = typeof(IKNmRcontWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            string espacio = typeof(IKNmRcontWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];

            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement();
            for (int i = 0; i < parametros.Length; i++)
            {
                if (!parametros[i].IsOut)
                {
                    valores[i] = Serializador(parametros[i].ParameterType, parametros[i].Name, espacio).ReadObject(lector);
                }
            }

            Message respuesta;
            try
            {
                object resultado = metodo.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new CuerpoRespuesta(metodo, espacio, resultado, valores));
            }
            catch (TargetInvocationException err)
            {
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Receiver"), err.InnerException.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre, string espacio)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, espacio, new[] { typeof(object[]) });
        }

        /// <summary>
        /// Tamanos del framing: 7 bits por byte, primero los bajos; el bit alto indica que sigue otro.
        /// </summary>
        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0) throw new IOException("Conexion cerrada");
                tamano |= (b & 0x7F) << corrimiento;
                if ((b & 0x80) == 0) return tamano;
            }
        }

        private static void EscribirTamano(Stream red, int tamano)
        {
            while (tamano > 0x7F)
            {
                red.WriteByte((byte)(tamano & 0x7F | 0x80));
                tamano >>= 7;
            }
            red.WriteByte((byte)tamano);
        }

        private static byte[] LeerBytes(Stream red, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            red.ReadExactly(datos, 0, cantidad);
            return datos;
        }

        #endregion

        /// <summary>
        /// El cuerpo de la respuesta: {Op}Response con {Op}Result (si no es void) y luego los
        /// parametros out y ref por nombre.
        /// </summary>
        private class CuerpoRespuesta : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly string espacio;
            private readonly object resultado;
            private readonly object[] valores;

            public CuerpoRespuesta(MethodInfo metodo, string espacio, object resultado, object[] valores) : base(true)
            {
                this.metodo = metodo;
                this.espacio = espacio;
                this.resultado = resultado;
                this.valores = valores;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", espacio);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, metodo.Name + "Result", espacio).WriteObject(escritor, resultado);
                }
                ParameterInfo[] parametros = metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                    {
                        Serializador(parametros[i].ParameterType, parametros[i].Name, espacio).WriteObject(escritor, valores[i]);
                    }
                }
                escritor.WriteEndElement();
            }
        }
    }
}
