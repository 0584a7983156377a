/*
 * Runs KNmRatif against the server hosted in-process on a free loopback port, making the same
 * calls the COM client makes. xUnit builds a new KNmRatifTests for each test, so each test opens
 * its own host and Dispose aborts it. Service keeps its record store in a static field, so records
 * written by one test stay there for later tests in the same run. Connect points a KNmRatif at the
 * port, Login adds a ProgramLogin, and Write and Read move UTF-8 packets through AS_ApplyUpdates
 * and AS_GetRecords. Restart and SlowService break sessions or make calls time out, to show when
 * KNmRatif logs in again, reports the loss, or does not resend a call.
 */
namespace KNmRatifBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;

    using KNmRatifBD.ServiceReference;

    using KNmRatifWCF;

    using Xunit;

    /// <summary>
    /// Drives KNmRatif the way the COM client does, against the stand-in server hosted here.
    /// </summary>
    public class KNmRatifTests : IDisposable
    {
        /// <summary>
        /// Chosen once per test instance. Restart reopens the host on this same port, the address
        /// the old channels still point at.
        /// </summary>
        private readonly int port = FreePort();
        /// <summary>
        /// Not readonly, because Restart and ATimedOutWrite_IsReportedAndNotSentAgain replace the
        /// host.
        /// </summary>
        private ServiceHost host;

        public KNmRatifTests()
        {
            this.host = Service.Open(this.port);
        }

        public void Dispose()
        {
            this.host.Abort();
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick a free port. The listener is stopped at
        /// once so that ServiceHost can then open that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Stops and starts the stand-in, so that the sessions of the old channels are lost.
        /// </summary>
        private void Restart()
        {
            // Abort drops the host at once. The per-session Service instances, with their user and
            // company, are lost, but the static store of records survives.
            this.host.Abort();
            this.host = Service.Open(this.port);
        }

        private KNmRatif Connect()
        {
            var server = new KNmRatif();
            server.Set_Appserver("localhost", this.port.ToString());
            return server;
        }

        /// <summary>
        /// The login code is ignored. Login("") therefore gives a KNmRatif whose login was refused,
        /// which AfterARestart_ARefusedReloginThrowsTheServersText relies on.
        /// </summary>
        private KNmRatif Login(string password = "clave")
        {
            var server = this.Connect();
            object dataOut;
            string text;
            server.ProgramLogin(new object[] { "ana", password }, out dataOut, out text);
            return server;
        }

        private static void Write(KNmRatif server, string provider, string records)
        {
            int errorCount;
            object ownerData = null;
            // Lines joined by "\n" make one packet, and the server splits it back into one record
            // per line.
            server.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(records), 0, out errorCount, ref ownerData);
        }

        /// <summary>
        /// Returns the record count and the packet text as "count:text". For example, "1:2 luis" is
        /// the answer when one record of two matches the command text.
        /// </summary>
        private static string Read(KNmRatif server, string provider, object parameters, string commandText, out object ownerData)
        {
            int recsOut;
            ownerData = null;
            var packet = server.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref parameters, ref ownerData);
            // KNmRatif hands the parameters back as an empty string, whether "x" or DBNull was
            // passed.
            Assert.Equal("", parameters);
            return recsOut + ":" + Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersCodeAndData()
        {
            var server = this.Connect();
            object dataOut;
            string text;

            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out text));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void ProgramLogin_RefusedGivesOneAndTheText_NoArrayThrows()
        {
            var server = this.Connect();
            object dataOut;
            string text;

            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out text));
            Assert.Equal("Usuario o clave en blanco", text);
            // A bare string where the object array belongs is rejected with a COMException.
            Assert.Throws<COMException>(() => server.ProgramLogin("ana", out dataOut, out text));
        }

        [Fact]
        public void ProviderReads_ReturnTheServersAnswer()
        {
            var server = this.Login();
            Write(server, "LEER", "1 ana\n2 luis");
            object ownerData = null;

            // Only "2 luis" contains "luis". The server joins the one parameter "x" into
            // ownerData.
            Assert.Equal("1:2 luis", Read(server, "LEER", "x", "luis", out ownerData));
            Assert.Equal("x", ownerData);
            // AS_GetParams answers with the provider's record count, 2 here.
            Assert.Equal(2, server.AS_GetParams("LEER", ref ownerData));
            Assert.Contains("LEER", (string)server.AS_GetProviderNames());
            // AS_RowRequest returns the records that start with the row, here "1".
            Assert.Equal("1 ana", Encoding.UTF8.GetString((byte[])server.AS_RowRequest("LEER", "1", 0, ref ownerData)));
            Assert.Equal("LEER 2: a,b", server.AS_DataRequest("LEER", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetRecords_SendsEmptyForNullCommandTextAndDBNullParams()
        {
            var server = this.Login();
            Write(server, "VACIO", "uno");
            object ownerData;

            Assert.Equal("1:uno", Read(server, "VACIO", DBNull.Value, null, out ownerData));
            // DBNull parameters reach the server as no parameters, so their join, put into
            // ownerData, is empty.
            Assert.Equal("", ownerData);
        }

        [Fact]
        public void ProviderWrites_ReturnDBNullForNullAndTheServersAnswer()
        {
            var server = this.Login();
            int errorCount;
            object ownerData = null;
            object parameters = null;

            // The server answers null, and KNmRatif turns that into DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("ESCRIBIR", Encoding.UTF8.GetBytes("a1\na2\nb1"), 0, out errorCount, ref ownerData));
            server.AS_Execute("ESCRIBIR", "a", ref parameters, ref ownerData);
            // Command text "a" removes "a1" and "a2". The count removed, 2, comes back through the
            // parameters, and only "b1" is left.
            Assert.Equal(2, parameters);
            Assert.Equal("1:b1", Read(server, "ESCRIBIR", DBNull.Value, "", out ownerData));
        }

        [Fact]
        public void AS_DataRequest_DataThatIsNoArrayThrowsInvalidCastUnwrapped()
        {
            // The failed cast comes out as InvalidCastException, not wrapped in a COMException.
            Assert.Throws<InvalidCastException>(() => this.Login().AS_DataRequest("LEER", "a"));
        }

        [Fact]
        public void Generic_SendsDBNullAsEmptyArray()
        {
            object dataOut;

            Assert.Equal(1, this.Login().Generic(DBNull.Value, out dataOut));
            // The company is null because AsignaEmpresa was not called in this session.
            Assert.Equal(new object[] { "ana", null, "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            // Server and test run on the same machine, so the two clocks agree within the minute
            // allowed.
            Assert.InRange(this.Login().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            var server = this.Login();
            server.ActualizarSalidas("PRG7");
            object ownerData;

            // ActualizarSalidas stores "user code" in the SALIDAS provider, so the record is read
            // back by its program code.
            Assert.Contains("ana PRG7", Read(server, "SALIDAS", DBNull.Value, "PRG7", out ownerData));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheSessionsCompany_BuscarPathProgramaArregloUsesIt()
        {
            var server = this.Login();
            object dataOut;

            server.AsignaEmpresa(new object[] { "EMP1" });
            server.BuscarPathProgramaArreglo(new object[] { "NOM" }, "-p", "A", "ana", out dataOut);
            // The server builds each path as company/user type/program.exe followed by the
            // parameters.
            Assert.Equal(new object[] { "EMP1/A/NOM.exe -p" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCode()
        {
            // The code is the number of items sent, 2.
            Assert.Equal(2, this.Login().GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsCodeDataAndError()
        {
            var server = this.Login();
            Write(server, "SQLT", "fila");
            object dataOut;
            string error;

            // The last word of the statement names the provider. SQLT holds one record, so the
            // code is 1, while NADA is empty and gives 0 with an error text.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT * FROM SQLT" }, out dataOut, out error));
            Assert.Equal(new object[] { "fila" }, dataOut);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out dataOut, out error));
            Assert.Equal("Sin registros en NADA", error);
        }

        [Fact]
        public void Procesar_ReturnsCodeDataAndError()
        {
            object dataOut;
            string error;

            Assert.Equal(1, this.Login().Procesar(new object[] { "x" }, out dataOut, out error));
            // With no company assigned, the data starts with an empty company and the error text
            // says so.
            Assert.Equal(new object[] { ": x" }, dataOut);
            Assert.Equal("Sin empresa asignada", error);
        }

        [Fact]
        public void AfterARestart_RetriedCallsLogInAgain_OthersReportTheLoss()
        {
            // Under Mono only the first call on a lost channel sees the timeout, so each call has
            // a KNmRatif of its own.
            var servers = new[] { this.Login(), this.Login(), this.Login() };
            Write(servers[0], "RECON", "r1");
            this.Restart();
            object dataOut;
            string error;
            object ownerData;

            // Generic is not retried. The lost session comes out as a COMException carrying the
            // "ingrese nuevamente" text.
            Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => servers[0].Generic(DBNull.Value, out dataOut)).Message);
            // Procesar reports the lost session through code 0 and a non-empty error text instead
            // of throwing.
            Assert.Equal(0, servers[1].Procesar(new object[] { "x" }, out dataOut, out error));
            Assert.NotEmpty(error);
            // AS_GetRecords is retried after a new login, and r1 is still found because the store
            // outlived the restart.
            Assert.Equal("1:r1", Read(servers[2], "RECON", DBNull.Value, "", out ownerData));
        }

        [Fact]
        public void ATimedOutWrite_IsReportedAndNotSentAgain()
        {
            this.host.Abort();
            // SlowService is opened on the same port, so new KNmRatif instances reach it.
            this.host = Service.Open(this.port, typeof(SlowService));
            var servers = new[] { this.Login(), this.Login() };
            foreach (var server in servers)
            {
                // The client waits a minute by default; the slow writes outlast one second.
                var channel = typeof(KNmRatif).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
                ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            }

            object dataOut;
            string error;
            object ownerData;

            // The write takes effect on the server, but the answer comes after the one-second
            // timeout. KNmRatif reports this as a lost session.
            Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => Write(servers[0], "LENTO", "w1")).Message);
            Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => servers[1].EjecutarSQL(new object[] { "SELECT * FROM LENTO" }, out dataOut, out error)).Message);
            // One call proves KNmRatif did not send the timed-out EjecutarSQL again.
            Assert.Equal(1, SlowService.SqlCalls);
            // A fresh login finds w1 exactly once, so the write that timed out was not repeated.
            Assert.Equal("1:w1", Read(this.Login(), "LENTO", DBNull.Value, "", out ownerData));
        }

        /// <summary>
        /// The stand-in, but AS_ApplyUpdates and EjecutarSQL answer two seconds after their work.
        /// </summary>
        public class SlowService : Service, IKNmRatifWCF
        {
            /// <summary>
            /// Static, because WCF creates one SlowService per session. Interlocked counts safely
            /// when calls arrive on different threads.
            /// </summary>
            public static int SqlCalls;

            /// <summary>
            /// Because SlowService lists IKNmRatifWCF again, WCF calls map to these new methods
            /// instead of the ones in Service.
            /// </summary>
            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                var result = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // The sleep comes after the work, so the effect lands on the server before the
                // client gives up.
                Thread.Sleep(2000);
                return result;
            }

            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                Interlocked.Increment(ref SqlCalls);
                var results = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
                Thread.Sleep(2000);
                return results;
            }
        }

        [Fact]
        public void AfterARestart_ARefusedReloginThrowsTheServersText()
        {
            var server = this.Login("");
            this.Restart();
            object ownerData;

            // After the restart, KNmRatif logs in again with the empty password. The server's
            // refusal text becomes the COMException message.
            Assert.Equal("Usuario o clave en blanco", Assert.Throws<COMException>(() => Read(server, "RECON", DBNull.Value, "", out ownerData)).Message);
        }

        [Fact]
        public void AFaultFromTheServerBecomesCOMException()
        {
            var server = this.Connect();

            // Without a login, the server faults, and KNmRatif turns the fault into a
            // COMException.
            Assert.Throws<COMException>(() => server.AS_GetProviderNames());
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var server = this.Login();
            server.Dispose();

            // After Dispose, even BuscarFechaServidor, which needs no login on the server, fails
            // with a COMException.
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
