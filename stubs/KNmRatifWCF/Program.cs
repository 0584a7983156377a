// Stand-in for the application server: hosts IKNmRatifWCF on the port given as first argument.
namespace KNmRatifWCF
{
    using System;

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var host = Service.Open(int.Parse(args[0])))
            {
                Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
                Console.ReadLine();
            }
        }
    }
}
