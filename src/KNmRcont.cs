/*
 * Exposes a COM object that forwards data-provider and program calls to a WCF service channel and
 * reports failures as COMException. Set_Appserver must run first to create the channel, and
 * ProgramLogin then opens the session. Both steps store their inputs so that InicializaServer can
 * replay them when a call has to reconnect. Six of the AS_ calls, plus EjecutarSQL, catch a
 * CommunicationException, reconnect and send the same call once more. AS_GetRecords also does this
 * on timeouts, while the remaining methods only report the error. Dispose closes or aborts the
 * current channel.
 */
using System;
using Midas;
using System.Runtime.InteropServices;

namespace KNmRcontBD
{
    /// <summary>
    /// Registered for COM with a generated dual class interface, so clients can reach the public
    /// methods both by dispatch and through the vtable, and create the object by its ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [Guid("E21BC08D-8D51-483A-BB82-76E53F1402D1"), ProgId("KNmRcontBD.KNmRcont")]
    public class KNmRcont : IKNmRcont, IAppServer, IDisposable
    {
        #region "Atributos"

        /// <summary>
        /// Current client channel. It stays null until the first Set_Appserver call, so any service
        /// method called earlier fails with a NullReferenceException, which that method's general
        /// catch turns into a COMException.
        /// </summary>
        private KNmRcontBD.ServiceReference.IKNmRcontWCF com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, which InicializaServer sends again after
        /// rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output slot for the login replayed by InicializaServer; it is overwritten on each
        /// reconnect and is not read anywhere else.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private String g_Txterror;
        private String g_host;
        private String g_puerto;
        /// <summary>
        /// Appended to the exception's full type name to form the COMException text on timeouts,
        /// and in several methods on communication errors as well.
        /// </summary>
        String MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        /// <summary>
        /// Creates no channel, so Set_Appserver has to be called before any service method.
        /// </summary>
        public KNmRcont()
        {
        }

        #region "Metodos"

        /**
          * Metodo : InicializaServer
          * Inidica : Inicializar de nuevo el servidor de aplicaciones, cuando la conexion se desconecta
        */
        private void InicializaServer()
        {
            // Rebuilds the channel from the stored values, which aborts the old one. It then logs
            // in again, because the contract requires a session and the new channel starts a new
            // one.
            Set_Appserver(g_host, g_puerto);
            // Only a result of 1 counts as failure here. If the replayed login itself hits a
            // communication error or timeout, ProgramLogin returns 0, so nothing is thrown and the
            // caller's retry goes ahead on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Set_Appserver builds a new channel on every call and aborts the previous one. The two
        /// values are kept so that InicializaServer can rebuild the same channel.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_host = valueA;
            g_puerto = valueB;

            if (com != null) ((System.ServiceModel.IClientChannel)com).Abort();

            var channelFactory = new KactusDiscovery.ServiceWrapper<KNmRcontBD.ServiceReference.IKNmRcontWCF>(valueA, valueB);
            com = channelFactory.Channel;
        }

        #endregion

        #region "Servicios"

        /// <summary>
        /// Sends a delta once and, on a communication error, reconnects and sends it again. The
        /// retry runs inside the catch block, so an exception from the retry reaches the caller
        /// unwrapped rather than as a COMException. The same holds for every retrying method below.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop hands to the client as a
                // null variant rather than an empty one.
                if (res == null) return DBNull.Value;
                return res;
            }
            catch (System.ServiceModel.FaultException err)
            {
                // Service faults carry the server's message, which is passed on without the
                // exception's type name.
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null) return DBNull.Value;
                return res;
            }
            catch (System.TimeoutException err)
            {
                // A timeout does not send the delta again: the server may have applied it before
                // the reply timed out.
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                // Any other exception becomes a COMException whose text is the full type name
                // followed directly by the message, with no separator.
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Converts the COM arguments into the array the contract expects and calls the service. On
        /// communication errors and on timeouts it reconnects and reads again.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull parameters become an empty string, which the next step wraps, so the service
            // receives the one-element array {""}.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] arr;
            // An object[] is sent as it is; any other value is wrapped, so Params = 5 goes out as
            // {5}.
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                arr = (object[])Params;
            }
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }
            try
            {
                Object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // The caller's Params is reset to an empty string, so whatever the service returns
                // through arr does not reach the COM client.
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also reconnects and sends the same
                // read again.
                InicializaServer();
                Object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// raises an InvalidCastException straight to the caller.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;
            if (!(Data is System.DBNull))
            {
                arr = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                arr = new object[1];
                arr[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.TimeoutException err)
            {
                // Timeouts are not retried here; the client receives the inactivity text instead.
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Takes no input; reconnects once on a communication error, like the other read calls.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference on both attempts, so the value the service
                // sends back on the successful call is the one the client sees.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Runs a command without any retry. A communication error is reported with its own message
        /// rather than the inactivity text, and the channel is left as it is. A later call that
        /// reconnects on communication errors can rebuild it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        #endregion

        #region Método

        /// <summary>
        /// Forwards the login and returns the service's code. InicializaServer treats 1 as failure.
        /// </summary>
        public int ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that is not an object[] replaces the saved
                // login data used for reconnects.
                g_data_in = p_data_in;    
                Object[] res_in = (Object[])p_data_in;  

                Object[] valor;
                int resultado = com.ProgramLogin(res_in, out valor, out p_txtError);

                p_data_out = valor;
                return resultado;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                // A communication error is not thrown. The method returns 0 with the message in
                // p_txtError and a boxed 0 in p_data_out, so a 0 result alone does not show that
                // the service was reached.
                p_data_out = 0; p_txtError = err.Message; return 0;
            }
            catch (System.TimeoutException err)
            {
                // Timeouts are handled the same way as communication errors: 0 is returned with
                // the message in p_txtError.
                p_data_out = 0; p_txtError = err.Message; return 0;
            }
            catch (Exception err)
            {
                // Other exceptions, including an InvalidCastException from non-array input, are
                // wrapped with only their message.
                throw new COMException(err.Message);
            }

        }

        /// <summary>
        /// Sends a parameter array to the service and returns its code with the output array. It
        /// does not reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            /*
           * Parametros : Objeto Array, parametros a enviar hacia el appserver
           * */

            object[] parametros;
            // The cast runs before the try, so the input must be DBNull, which becomes {""}, or an
            // object[].
            if (!(pDataIN is System.DBNull))
            {
                parametros = (object[])pDataIN;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                object[] arrSalida;
                int res = com.Generic(parametros, out arrSalida);
                pDataOUT = arrSalida;
                return res;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                // Communication errors are reported with the same inactivity text as timeouts.
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Returns the service's date unchanged. Failures are reported with two spaces between the
        /// type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the code with no reconnect; errors are wrapped the same way as in
                // BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma becomes a COMException
                // naming InvalidCastException.
                object[] parametros = (object[])pArrPrograma;
                object[] arrSalida;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out  arrSalida);
                pDataOUT = arrSalida;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] parametros = (Object[])pDataIN;
                // Returns the service's code unchanged, with no reconnect.
                return com.GenerarRMT(parametros);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                // No reply is expected; any failure surfaces only as a COMException.
                com.AsignaEmpresa(parametros);
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] arrSalida;
                int res = com.EjecutarSQL(parametros, out arrSalida, out pStError);
                pDataOUT = arrSalida;
                return res;
            }
            catch (System.ServiceModel.FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // EjecutarSQL reconnects on communication errors and then sends the statement
                // again. A timeout is raised instead, because the server may already have run it.
                InicializaServer();
                // The input is cast again because the local declared in the try block is out of
                // scope in this catch.
                object[] parametros = (object[])pDataIN;
                object[] arrSalida;
                int res = com.EjecutarSQL(parametros, out arrSalida, out pStError);
                pDataOUT = arrSalida;
                return res;
            }
            catch (System.TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        #endregion

        #region Soporte

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel must be aborted, because Close on a faulted WCF channel throws. Any
        /// other state is closed normally. Channels replaced by earlier Set_Appserver calls were
        /// already aborted there.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    // Close waits for the session to end in an orderly way and can itself throw,
                    // for example on a timeout. That exception is not caught here.
                    channel.Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// COM-visible interface declaring Set_Appserver, the login and the custom operations. The AS_
    /// methods are not declared in it.
    /// </summary>
    [ComVisible(true)]
    [Guid("0F9026CA-EFD3-44C9-9F8F-8F9096605E85")]
    public interface IKNmRcont
    {
        void Set_Appserver(String valueA ,String valueB);
        Int32 ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out String p_txtError);
        Int32 Generic(System.Object pDataIN, out System.Object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(System.String pStCodProg);
        void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT);
        int GenerarRMT(System.Object pDataIN);
        void AsignaEmpresa(System.Object pDataIN);
        int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError);
    }
}
