using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using BellaNo;

namespace Mironex.WCF
{
    /// <summary>
    /// Hospeda o UsuarioWcd fora do IIS: endereço e conexão vêm do arquivo de configuração.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // This must be set before Open so requests find the connection. A missing DbMironex
            // entry throws here.
            SqlServerDb.DbMironex = ConfigurationManager.ConnectionStrings["DbMironex"].ConnectionString;

            using (ServiceHost host = new ServiceHost(typeof(UsuarioWcd)))
            {
                host.Open();
                Console.WriteLine("UsuarioWcd em {0}", host.BaseAddresses[0]);
                // This blocks the main thread forever to keep the host open, so the using block
                // never ends normally.
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
