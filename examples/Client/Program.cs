// Does the COM client's part: creates KNmRatif, logs in and reads through a provider.
// Arguments: host port user password provider.
namespace Client
{
    using System;
    using System.Text;

    using KNmRatifBD;

    /// <summary>
    /// Logs in to the application server through KNmRatif, then prints the server's date and every
    /// record of the provider named in the fifth argument.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new KNmRatif();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string text;
            // The user and password go in as an object array. Code 1 means the login was refused
            // and text holds the reason, so the client stops there.
            var code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out text);
            Console.WriteLine("ProgramLogin: " + code + " " + text);
            if (code == 1)
            {
                return;
            }

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            // Count -1 asks for every record. KNmRatif passes the null command text and the DBNull
            // parameters to the server as empty values.
            var packet = server.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut);
            Console.WriteLine(Encoding.UTF8.GetString((byte[])packet));
            server.Dispose();
        }
    }
}
