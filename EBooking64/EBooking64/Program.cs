/*
 * Process of the out-of-process COM server EBooking.ComStarter64: registers the class for COM clients
 * (the 32-bit EBooking.ComStarter in the host creates it by its ProgID) and runs the WPF dispatcher on
 * this STA thread, which receives the COM calls and shows the client's windows. The process ends when
 * ComStarter64.Close ends it or the dispatcher is shut down.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using EBooking;

namespace EBooking64
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var services = new RegistrationServices();
            int cookie = services.RegisterTypeForComClients(typeof(ComStarter64), RegistrationClassContext.LocalServer, RegistrationConnectionType.MultipleUse);
            Trace.WriteLine($"EBooking64|registered {typeof(ComStarter64).FullName}|{cookie}|{DateTime.Now:o}");
            try
            {
                Dispatcher.Run();
            }
            finally
            {
                services.UnregisterTypeForComClients(cookie);
            }
            return 0;
        }
    }
}
