/*
 * Exposes a COM class that forwards each call to a WCF session channel built for a host and port,
 * and turns WCF failures into COMException for COM callers. Set_Appserver has to run first, since
 * the channel stays null until then. ProgramLogin records its input so that InicializaServer can
 * open a fresh channel to the stored host and port and replay the same login. Several methods
 * catch a CommunicationException, reconnect that way and retry once, and only AS_GetRecords also
 * retries after a timeout. Variant arguments are normalized into object arrays before they cross
 * the channel, and Dispose closes or aborts it.
 */
namespace KNmRatifBD
{
    using System;
    using System.Runtime.InteropServices;

    using KNmRatifBD.ServiceReference;

    using KactusDiscovery;

    using Midas;

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmRatifBD.KNmRatif")]
    [Guid("8A495FD7-69AF-4BFA-A62C-ABC8FEB72B7F")]
    public class KNmRatif : IKNmRatif, IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text placed after the exception type name when a call times out or, in some
        /// methods, loses its connection. The AS_* methods and Generic join the two with no
        /// separator; the later methods put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the channel null, so Set_Appserver must be called before any other member, or the
        /// first forwarded call fails with a COMException built from a NullReferenceException.
        /// </summary>
        public KNmRatif()
        {
        }

        /// <summary>
        /// Current WCF channel, replaced on each Set_Appserver and released by Dispose; it is cast
        /// to IClientChannel to abort or close it.
        /// </summary>
        private IKNmRatifWCF com;

        /// <summary>
        /// Rebuilds the session after a lost connection by opening a new channel to the stored host
        /// and port and replaying the last ProgramLogin input. Only a return of 1 counts as failure
        /// and becomes a COMException carrying the server's error text. A replayed login that
        /// itself hits a transport error or timeout returns 0, so the caller's retry still goes
        /// ahead on the new channel.
        /// </summary>
        void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Input of the last ProgramLogin call, kept for InicializaServer to replay; null until
        /// ProgramLogin has run.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Outputs of the login replayed by InicializaServer; g_Txterror supplies the message when
        /// that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused on every reconnect.
        /// </summary>
        string g_host;
        string g_port;

        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;
            // An existing channel is aborted rather than closed, so switching servers does not
            // wait for a graceful shutdown of the old session.
            if (this.com != null)
            {
                ((System.ServiceModel.IClientChannel)this.com).Abort();
            }

            // Each call builds a new channel and therefore a new session under the
            // session-required contract; InicializaServer follows it with a replayed login.
            this.com =
                new ServiceWrapper<IKNmRatifWCF>(host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result goes back to COM as DBNull.Value, which marshals as a VT_NULL
                // variant instead of VT_EMPTY.
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // FaultException derives from CommunicationException, so the clause above keeps
                // server faults out of this path and only transport failures reconnect here. The
                // retry runs inside this catch clause, so anything it throws reaches the caller as
                // is, without the wrapping done by the clauses below.
                this.InicializaServer();
                // The delta is sent once more on the new session, and ErrorCount and OwnerData are
                // assigned again by this second call.
                var result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose message is the type name
                // followed directly by the original message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null command text is sent as an empty string.
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] _param;

            // The contract takes an object array by reference, so a single value is wrapped. For
            // example, DBNull becomes "" and then {""}, 5 becomes {5} and null becomes {null},
            // while an object array passes unchanged.
            if (Params is object[])
            {
                _param = (object[])Params;
            }
            else
            {
                _param = new object[1];
                _param[0] = Params;
            }

            try
            {
                var result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _param, ref OwnerData);

                // The caller's Params is reset to an empty string whatever the server wrote back
                // into the array, so the returned parameters do not reach COM.
                Params = "";

                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                var result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _param, ref OwnerData);

                Params = "";

                return result;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also reconnects, replays the login and
                // repeats the read once.
                this.InicializaServer();
                var result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _param, ref OwnerData);

                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _param;
            // A null Data is cast to a null array rather than wrapped. A value that is neither
            // DBNull nor an object array throws InvalidCastException before the try, so that error
            // is not turned into a COMException.
            if (!(Data is DBNull))
            {
                _param = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                _param = new object[1];
                _param[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, _param);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The request is asked once more after reconnecting; a second failure propagates
                // from inside this clause.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, _param);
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
        /// Uses the same mapping as AS_DataRequest: faults pass their message through, transport
        /// failures reconnect and retry once, and timeouts report the fixed text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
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
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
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
        /// The row is forwarded untouched; no DBNull or array normalization happens here, unlike
        /// AS_GetRecords and AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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
        /// There is no reconnect here. A transport failure is reported with only its own message,
        /// and the command is not sent again.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a login that fails is what
                // InicializaServer replays later.
                this.g_data_in = p_data_in;
                object[] dataOUT;
                // The cast sits inside the try, so a non-array input ends in the last clause as a
                // COMException carrying only the message text.
                var results = this.com.ProgramLogin((object[])p_data_in, out dataOUT, out p_txtError);

                p_data_out = dataOUT;
                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Transport failures and timeouts are returned rather than thrown, with result 0,
                // p_data_out set to a boxed integer 0 and p_txtError holding the message. Callers
                // therefore have to check the error text, and InicializaServer treats this outcome
                // as success.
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
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;

            // DBNull is replaced by {""}; anything else must already be an object array, and that
            // cast runs before the try.
            if (pDataIN is DBNull)
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                dataIN = (object[])pDataIN;
            }

            try
            {
                object[] dataOUT;
                var results = this.com.Generic(dataIN, out dataOUT);

                pDataOUT = dataOUT;
                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic does not reconnect: a lost connection is reported with the fixed text,
                // just like a timeout.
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
        /// This method and the four after it neither reconnect nor retry, and their messages put
        /// two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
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

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOUT;
                // The cast of pArrPrograma runs inside the try, so a value that is not an object
                // array surfaces as a COMException naming InvalidCastException.
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                // pDataOUT is assigned only after the call returns; each failure path throws
                // instead.
                pDataOUT = dataOUT;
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The server's integer result is returned as is, with no interpretation here.
                return this.com.GenerarRMT((object[])pDataIN);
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

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[])pDataIN);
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOUT;
                var results = this.com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;

                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only transport failures reconnect and rerun the statement with the same input;
                // faults and other errors become COMException.
                this.InicializaServer();
                object[] dataOUT;
                var results = this.com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;

                return results;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement already, so it is not sent again.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataOut;
                var results = this.com.Procesar((object[])pDataIn, out dataOut, out pStError);
                pDataOut = dataOut;

                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // As in ProgramLogin, a transport failure or timeout returns 0 with a boxed 0 as
                // output and the message in pStError instead of throwing.
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted, while any
                // other state is closed normally; com keeps its reference afterwards.
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)this.com).Close();
                }
            }
        }
    }
}
