using System.ServiceProcess;

namespace WFLHTMLCONVERTOR
{
    static class Program
    {
        /// <summary> 
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Only the HTMLConvertor service is hosted; Run blocks until the service control
            // manager stops it.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new HTMLConvertor() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
