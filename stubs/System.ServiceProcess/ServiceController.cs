// Stand-in for Windows service control: a service runs when a file named after it exists in the
// folder that the environment variable GALVATRAVM_SERVICES names; a custom command is appended to it.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        readonly string file;

        public ServiceController(string name)
        {
            file = Path.Combine(Environment.GetEnvironmentVariable("GALVATRAVM_SERVICES") ?? "", name);
        }

        public ServiceControllerStatus Status
        {
            get { return File.Exists(file) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void ExecuteCommand(int command)
        {
            File.AppendAllText(file, command + Environment.NewLine);
        }
    }
}
