// Stand-in for the application server, not its logic: hosts the maintenance contract over net.tcp
// so that the component has a server to reach.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KGnMntabBD.ServiceReference;

namespace MaintenanceServer
{
    /// <summary>
    /// Starts the stand-in at net.tcp://localhost:port/, the port being its one argument.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(MaintenanceService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IMaintenanceService), new NetTcpBinding(SecurityMode.None), address);
            endpoint.Behaviors.Add(new KnownTypeBehavior());
            host.Open();
            Console.WriteLine("Listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
