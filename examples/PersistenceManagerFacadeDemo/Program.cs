/*
 * Opens an application file through the default facade, prints the name, serial port, offset and
 * drift of its first VPU, sets that VPU's offset and drift to 10 and 12 while keeping its port,
 * prints the first VPU again, and then waits for a key. The session is disposed when the using
 * block ends, before the key prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using torneTec.Veos.Common.Components.PersistenceManagerFacade;
using torneTec.Veos.Common.Libraries.VeosObjectModel;

namespace PersistenceManagerFacadeDemo
{
  public class Program
  {
    public static void Main (string[] args)
    {
      PersistenceManagerFacade facade = PersistenceManagerFacade.Default;
      // The relative path is resolved against the process's working directory, so the demo has to
      // be started from the folder that holds myApp.
      using (ISession session = facade.OpenApplicationFile(@"myApp/myApp.vapp"))
      {
        // display information of first vpu
        foreach (IVpu vpu in session.SimulationSystem.Vpus)
        {
          Console.WriteLine("----------------------------");
          Console.WriteLine("Vpu:       {0}", vpu.Name);
          Console.WriteLine("ComPort:   {0}", vpu.Configuration.ComPort);
          Console.WriteLine("Offset:    {0}", vpu.Configuration.Offset);
          Console.WriteLine("Drift:     {0}", vpu.Configuration.Drift);
          Console.WriteLine("----------------------------");

          // update offset and drift
          session.UpdateVpuRuntimeConfiguration(vpu, (byte)vpu.Configuration.ComPort, 10, 12);

          // Leaving after the first VPU limits the update to that one; with no VPUs neither loop
          // body runs and nothing is written.
          break;
        }

        // display information of first vpu
        foreach (IVpu vpu in session.SimulationSystem.Vpus)
        {
          Console.WriteLine("----------------------------");
          Console.WriteLine("Vpu:       {0}", vpu.Name);
          Console.WriteLine("ComPort:   {0}", vpu.Configuration.ComPort);
          Console.WriteLine("Offset:    {0}", vpu.Configuration.Offset);
          Console.WriteLine("Drift:     {0}", vpu.Configuration.Drift);
          Console.WriteLine("----------------------------");

          break;
        }          
      }

      Console.WriteLine();
      Console.WriteLine("Press any key to continue.");
      Console.ReadKey();
    }
  }
}
