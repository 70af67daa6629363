/*
 * Exposes a COM object that forwards each call from a COM client to a WCF service channel and
 * turns the results and failures into values and COMExceptions that COM can carry. Set_Appserver
 * must run before any forwarding call: it stores the server and service names and creates the
 * channel held in com. ProgramLogin stores its input in g_data_in. When a call fails with
 * CommunicationException, several methods call InicializaServer, which replays Set_Appserver and
 * ProgramLogin from those stored values and then repeats the call once. Other failures become
 * COMExceptions, some carrying the fixed inactivity text in Message.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmKronoBD
{
    /// <summary>
    /// COM interface for the operations outside the provider calls. COM clients bind to it through
    /// the fixed Guid and the member order, so changing either changes what existing clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("15396CE1-9555-422B-96D1-9B0CE405180A")]
    public interface IKNmKrono
    {
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);  
    }

    /// <summary>
    /// Registered under the ProgId for late-bound creation. AutoDual also exposes the public
    /// methods through a generated class interface. The AS_ methods serve Midas.IAppServer and the
    /// remaining methods serve IKNmKrono.
    /// </summary>
    [ComVisible(true)]
    [Guid("7ADE599F-169D-40E5-8075-31A11BED6AC9")]
    [ProgId("KNmKronoBD.KNmKrono")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmKrono : IDisposable, Midas.IAppServer, IKNmKrono
    {
        /// <summary>
        /// Channel to the WCF contract. It is null until Set_Appserver runs, and Set_Appserver
        /// replaces it. The contract requires a session, so each new channel is a new server
        /// session.
        /// </summary>
        private ServiceReference.IKNmKronoWCF com;
        /// <summary>
        /// Inactivity text for COM callers, telling them to sign in again. The AS_ methods and
        /// Generic append it directly to the exception type name, with no separator. The later
        /// methods put two spaces between the type name and the text.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        //constructor
        public KNmKrono()
            : base()
        {
        }

        //Reconecta Evento de Cliente WCF cuando se cae workerprocess de la afiliada
        private void InicializaServer()
        {
            // Reuses the names stored by the last Set_Appserver. The channel must be rebuilt
            // before the login is replayed, because the login runs on the new channel.
            Set_Appserver(g_servidor, g_servicio);
            // Login y lee parámetros del programa
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) // ERROR
            {
                // InicializaServer runs inside a catch block, so this exception leaves the calling
                // method directly and skips its remaining catch clauses. ProgramLogin returns 1 on
                // connection failures, so a failed reconnect also ends here.
                throw new COMException(g_Txterror);                
            }  
        }

        //variables globales;
        object g_data_in; 
        /// <summary>
        /// Out targets for the login that InicializaServer replays. Each reconnect overwrites them.
        /// </summary>
        object g_data_out; 
        string g_Txterror; 
        /// <summary>
        /// Set only by Set_Appserver and read by InicializaServer when it rebuilds the channel.
        /// </summary>
        string g_servidor; 
        string g_servicio; 
       
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor; 
            g_servicio = pStServicio;
            // Each call builds a new wrapper and channel; the old channel, often faulted, is aborted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel comes from a ServiceWrapper built from the two names. The IClientChannel
            // casts here and in Dispose depend on the channel implementing that interface.
            com = new ServiceWrapper<ServiceReference.IKNmKronoWCF>(pStServidor, pStServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members
        /// <summary>
        /// A faulted WCF channel throws on Close, so it is aborted instead. com is left set after
        /// this.
        /// </summary>
        public void Dispose()
        {
            //Esta función no esta en la interfaz, solo se ejecuta haciendo using.
            //No la ejecutan internamente midas/datasnap
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion

        #region IAppServer Members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // On a CommunicationException the update is sent again after reconnecting. If the
                // first attempt reached the server, the same delta can be applied twice. The retry is
                // not guarded, so a second failure reaches the COM caller as a raw .NET exception.
                // After a timeout it reconnects but does not resend, because the server may already
                // have applied the delta.
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value so the COM caller receives a database null
                // rather than an empty value.
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // before that one or server faults would trigger a reconnect. Only the server's
                // text is passed on, with no type name.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (data == null)
                {
                    return DBNull.Value;
                }
                return data;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The channel is rebuilt for later calls, but this call reports the inactivity
                // text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other failure is reported as type name plus message with no separator, for
                // example "System.InvalidCastException" followed directly by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before sending. A null CommandText becomes "". Params is sent as
        /// an object[]: an array passes through unchanged, and any other value is wrapped in a
        /// one-element array. DBNull is first turned into "", so it is sent as {""}, and a Params
        /// of 5 is sent as {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] server_params;
            if ((Params is object[]) && !(Params is DBNull))
                server_params = (object[])Params;
            else
            {
                server_params = new object[1];
                server_params[0] = Params;
            }

            try
            {
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref server_params, ref OwnerData);
                // After the call Params is always set to "", so changes the server makes to
                // server_params are not handed back to the caller.
                Params = "";
                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref server_params, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // This is the only method that retries after a timeout. It reconnects and repeats
                // the call once. The repeated call is outside the try, so any exception it throws
                // reaches the caller unconverted.
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref server_params, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] server_params;
            // DBNull becomes {""}. Any other value must already be an object[]. The cast runs
            // before the try, so an InvalidCastException here is not turned into a COMException.
            if (!(Data is DBNull))
                server_params = (object[])Data;
            else
            {
                server_params = new object[1];
                server_params[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, server_params);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, server_params);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_GetRecords, a timeout here is not retried and is reported with the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Same pattern as the other provider calls: one reconnect and retry on a
                // connection failure, and no retry on a timeout.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref straight to the channel, so the server's value
                // replaces the caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are passed through unchanged. Only a connection failure
                // triggers a reconnect and retry.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This provider call never reconnects. A connection failure is reported with its
                // own message and the channel stays as it was.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so InicializaServer later replays exactly
                // what the caller passed, even if this cast fails.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] pDataOUT;
                // The server's return code is returned unchanged. InicializaServer treats 1 as
                // failure.
                int resultado = com.ProgramLogin(data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A connection failure does not throw here. The caller gets 1 (error) with the error
                // text in p_txtError and p_data_out set to 0.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported like a connection failure: 1 is returned, p_data_out is 0,
                // and the text goes to p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Other failures, including a non-array p_data_in, carry only the message, not the
                // type name.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull becomes {""}. Any other value must be an object[]. The cast runs before the
            // try, so a wrong type escapes as a raw InvalidCastException.
            if (pDataIN is DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else data_in = (object[])pDataIN;

            try
            {
                object[] pDataOut;
                var result = com.Generic(data_in, out pDataOut);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // There is no reconnect here. Connection failures and timeouts both carry the
                // inactivity text, so the caller is told to sign in again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the date and time reported by the service. Failures are reported as type
                // name, two spaces, then the text, for example "System.TimeoutException" followed
                // by two spaces and the inactivity text.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded as is. No reconnect is attempted on any failure.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array pArrPrograma is reported as a
                // COMException that starts with the type name.
                object[] data_in = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the server's integer result unchanged. The cast inside the try makes a
                // wrong input type a COMException.
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The call returns nothing, so success is signalled only by the absence of an
                // exception.
                object[] data_in = (object[])pDataIN;
                    com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] pDataOut;
                // Both the result code and pStError come from the server. On success they are
                // returned as received.
                int result = com.EjecutarSQL(data_in, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The variables declared in the try are not in scope here, so the input is cast
                // again for the repeated call after reconnecting.
                object[] data_in = (object[])pDataIN;
                object[] pDataOut;
                int result = com.EjecutarSQL(data_in, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                // After a timeout the channel is rebuilt but the SQL is not sent again. The caller
                // gets the inactivity text.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
