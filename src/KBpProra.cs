/*
 * Exposes a COM object that relays Midas.IAppServer provider calls and the IKBpProra calls to a
 * sessionful WCF service, turning COM variants into the object arrays the service contract
 * expects. Set_Appserver has to run first to open the channel. ProgramLogin's input is then kept
 * so that a lost connection can be rebuilt by reopening the channel and logging in again. Each
 * forwarding method reports a service fault as a COMException with the fault text. On a
 * communication failure or timeout, some methods reconnect and retry once, others raise the
 * inactivity message, and ProgramLogin returns 0. Dispose closes the channel, or aborts it if it
 * has faulted.
 */
using KBpProraBD.ServiceReference;
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;

namespace KBpProraBD
{
    /// <summary>
    /// AutoDual exposes the class's public methods to COM through a dual interface, and the ProgId
    /// lets late-bound callers create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E7FF8F29-BC19-4037-BC14-F3C13F1052CB")]
    [ProgId("KBpProraBD.KBpProra")]
    [ComVisible(true)]
    public class KBpProra : IKBpProra, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel every forwarding call goes through; it is null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException that the general catch turns into a
        /// COMException.
        /// </summary>
        private IKBpProraWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer to log in again on a
        /// fresh channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Data out and error text of that replayed login; InicializaServer inspects them to decide
        /// whether to raise.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the most recent Set_Appserver call, reused when reconnecting.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// User-facing text for a lost session, saying the inactivity time was exceeded and asking
        /// the user to log in again; used where a method reports instead of retrying.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Midas.IAppServer Members
        /// <summary>
        /// On a communication failure or timeout this reconnects and repeats the call once. If the
        /// retry fails again, its exception is thrown from inside the catch block, so the sibling
        /// catch clauses do not convert it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            try
            {

                var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the caller
                // as a Null variant rather than an Empty one.
                if (obj == null)
                    return DBNull.Value;
                return obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {

                // FaultException derives from CommunicationException, so this clause has to stay
                // ahead of that one; a service-side fault is reported as is and never triggers a
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                if (obj == null)
                    return DBNull.Value;
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                if (obj == null)
                    return DBNull.Value;
                return obj;
            }
            catch (Exception ex)
            {
                // The text is the exception's full type name followed directly by its message,
                // with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// The service takes Params as an object array, so other values are wrapped. DBNull becomes
        /// [""], a single value 5 becomes [5], null becomes [null], and an existing array passes
        /// unchanged. A null CommandText is sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] TempParams;
            if (Params is object[] && !(Params is DBNull))
                TempParams = (object[])Params;
            else
            {
                TempParams = new object[1];
                TempParams[0] = Params;
            }
            try
            {
                var temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref TempParams, ref OwnerData);
                // On every return path the caller's Params comes back as an empty string; whatever
                // the service writes into TempParams is not handed back.
                Params = "";
                return temp;

            }
            catch (System.ServiceModel.FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref TempParams, ref OwnerData);
                Params = "";
                return temp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref TempParams, ref OwnerData);
                Params = "";
                return temp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Data must be DBNull or an object array, and DBNull is sent as [""]. The cast runs before
        /// the try block, so a non-array value escapes as an InvalidCastException without
        /// COMException wrapping, while a null Data is passed on as null.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] obj;
            if (!(Data is DBNull))
                obj = (object[])Data;
            else
            {
                obj = new object[1];
                obj[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (System.ServiceModel.FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures reconnect here; a timeout is raised with the
                // inactivity message and no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException ex)
            {

                // The text is the exception's full type name followed directly by the inactivity
                // message.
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
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect policy as AS_DataRequest.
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
                // OwnerData travels by reference, so the value the service sets is what the COM
                // caller receives.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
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
        /// <summary>
        /// Unlike the other provider calls, this one never reconnects. A communication failure is
        /// raised with the exception's own message, and a timeout is raised with the inactivity
        /// message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException ex)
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

        #region IKBpProra Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even if the login then fails, so InicializaServer always
                // replays the most recent attempt.
                g_data_in = p_data_in;
                object[] pDataOUT;
                var result = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                // On success the data out is the service's object array, and the result code is
                // returned unchanged.
                p_data_out = pDataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The exception text goes to p_txtError. The integer 0 in p_data_out is what sets
                // this case apart from a login the service actually answered, whose data out is an
                // array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // This also covers a p_data_in that is not an object array: the cast failure is
                // raised with its message only, without the type name used elsewhere.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""]. Any other value is cast before the try block, so a wrong
        /// type escapes as InvalidCastException. Nothing here reconnects: communication errors and
        /// timeouts both yield the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_;
            if (pDataIN is DBNull)
            {
                pDataIN_ = new object[1];
                pDataIN_[0] = "";
            }
            else
                pDataIN_ = (object[])pDataIN;
            try
            {
                object[] pDataOUT_;
                var result = com.Generic(pDataIN_, out pDataOUT_);
                pDataOUT = pDataOUT_;
                return result;
            }
             catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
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

        /// <summary>
        /// Returns the service's date and time. Failures other than faults are reported as the
        /// exception type name, two spaces and either the inactivity message or the exception's own
        /// message, with no reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {           
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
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

        /// <summary>
        /// Same error mapping as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {                
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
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
        
        /// <summary>
        /// pArrPrograma is cast inside the try, so a wrong type surfaces as a COMException naming
        /// InvalidCastException. The service's array is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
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
        
        /// <summary>
        /// Returns the service's result code unchanged; errors are mapped as in
        /// BuscarFechaServidor.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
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
        
        /// <summary>
        /// No return value; errors are mapped as in BuscarFechaServidor.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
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

        /// <summary>
        /// The only IKBpProra call that reconnects. On a communication failure or timeout it logs
        /// in again through InicializaServer and repeats the call once, casting pDataIN afresh.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _pDataOUT;
                var result = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] _pDataOUT;
                var result = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] _pDataOUT;
                var result = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the session from stored state: it opens a new channel to the last host and
        /// port, then replays the last ProgramLogin input on it, so it relies on both of those
        /// calls having run before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A login result of 1 is taken as failure and raised with the service's error text, so
            // the pending retry never runs. A login that does not reach the service gives 0 with 0
            // in place of the data out, and is raised the same way with the fault text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Every call opens a new channel and keeps the values for later reconnects; the channel it
        /// replaces is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The old channel is set aside and aborted only after the new one exists, so if
            // building the new channel throws, com still points at the previous one.
            var previous = com;
            // The IClientChannel casts in this class assume the object returned here is a WCF
            // channel proxy.
            com = new ServiceWrapper<IKBpProraWCF>(host, port).Channel;
            if (previous != null)
                ((System.ServiceModel.IClientChannel)previous).Abort();
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Close shuts the session down gracefully but throws on a faulted channel, so a faulted
        /// channel is aborted instead. With no channel yet, Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();

                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();

                }
            }

        }
    }
}
