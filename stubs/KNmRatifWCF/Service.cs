// Stand-in for the application server: one instance a session, holding the session's user and
// company, and an in-memory store of records a provider name. A data packet here is a byte[] of
// UTF-8 text, one record a line.
namespace KNmRatifWCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;

    using KNmRatifBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Service : IKNmRatifWCF
    {
        private static readonly Dictionary<string, List<string>> Store = new Dictionary<string, List<string>>();

        private string user;
        private string company;

        /// <summary>
        /// Opens the host of this service, or of the subclass given, at the address that
        /// ServiceWrapper builds for this port.
        /// </summary>
        public static ServiceHost Open(int port, Type service = null)
        {
            var host = new ServiceHost(service ?? typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmRatifWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmRatifWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Every operation but ProgramLogin and BuscarFechaServidor needs a logged-in session.
        /// </summary>
        private void CheckLogin()
        {
            if (this.user == null)
            {
                throw new FaultException("No ha iniciado sesión");
            }
        }

        /// <summary>
        /// Hands the provider's records, made empty on first use, out under the store's lock.
        /// </summary>
        private T Records<T>(string providerName, Func<List<string>, T> use)
        {
            this.CheckLogin();
            lock (Store)
            {
                List<string> records;
                if (!Store.TryGetValue(providerName, out records))
                {
                    Store[providerName] = records = new List<string>();
                }

                return use(records);
            }
        }

        private static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", records));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            return this.Records(ProviderName, r => { r.AddRange(Encoding.UTF8.GetString((byte[])Delta).Split('\n')); return (object)null; });
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var found = this.Records(ProviderName, r => r.Where(l => l.Contains(CommandText)).Take(Count == -1 ? int.MaxValue : Count).ToList());
            RecsOut = found.Count;
            OwnerData = string.Join(",", Params);
            return Packet(found);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return this.Records(ProviderName, r => ProviderName + " " + r.Count + ": " + string.Join(",", Data));
        }

        public object AS_GetProviderNames()
        {
            this.CheckLogin();
            lock (Store)
            {
                return string.Join(",", Store.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return this.Records(ProviderName, r => r.Count);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return this.Records(ProviderName, r => Packet(r.Where(l => l.StartsWith((string)Row))));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = this.Records(ProviderName, r => r.RemoveAll(l => l.Contains(CommandText)));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrWhiteSpace((string)pDataIN[0]) || string.IsNullOrWhiteSpace((string)pDataIN[1]))
            {
                pStError = "Usuario o clave en blanco";
                return 1;
            }

            this.user = (string)pDataIN[0];
            pDataOUT = new object[] { this.user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.CheckLogin();
            pDataOUT = new object[] { this.user, this.company, string.Join(",", pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Records("SALIDAS", r => { r.Add(this.user + " " + pStCodProg); return r; });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)(this.company + "/" + pStTipUsua + "/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.CheckLogin();
            this.company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            // The stand-in has no database: the last word of the statement names a provider.
            var table = ((string)pDataIN[0]).Split(' ').Last();
            pDataOUT = this.Records(table, r => r.ToArray<object>());
            pStError = pDataOUT.Length == 0 ? "Sin registros en " + table : "";
            return pDataOUT.Length;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            this.CheckLogin();
            pDataOut = new object[] { this.company + ": " + string.Join(",", pDataIn) };
            pStError = this.company == null ? "Sin empresa asignada" : "";
            return pDataIn.Length;
        }
    }
}
