// Stand-in for the object model library (torneTec.Veos.Common.Libraries.VeosObjectModel), which can't be had:
// only the members that the facade and its example call.
namespace torneTec.Veos.Common.Libraries.VeosObjectModel
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;

  /// <summary>
  ///   The serial communication ports; a port id and its member convert by cast.
  /// </summary>
  public enum SerialPortEnum
  {
    /// <summary>The first serial port.</summary>
    Serial1 = 1,

    /// <summary>The second serial port.</summary>
    Serial2 = 2,

    /// <summary>The third serial port.</summary>
    Serial3 = 3,

    /// <summary>The fourth serial port.</summary>
    Serial4 = 4
  }

  /// <summary>
  ///   A loaded simulation application.
  /// </summary>
  public interface ISimulationApplication
  {
    /// <summary>Gets the simulation system, or null once the application is closed.</summary>
    ISimulationSystem SimulationSystem { get; }

    /// <summary>Closes the application.</summary>
    void Close();
  }

  /// <summary>
  ///   A simulation system, holding its VPUs.
  /// </summary>
  public interface ISimulationSystem
  {
    /// <summary>Gets the VPUs.</summary>
    VpuCollection Vpus { get; }

    /// <summary>Removes the given VPU.</summary>
    /// <param name="vpu">The VPU.</param>
    void RemoveVpu(IVpu vpu);
  }

  /// <summary>
  ///   A virtual processing unit.
  /// </summary>
  public interface IVpu
  {
    /// <summary>Gets the id.</summary>
    Guid Id { get; }

    /// <summary>Gets the name.</summary>
    string Name { get; }

    /// <summary>Gets the runtime configuration.</summary>
    VpuConfiguration Configuration { get; }
  }

  /// <summary>
  ///   The runtime configuration of a VPU.
  /// </summary>
  public class VpuConfiguration
  {
    /// <summary>Gets or sets the serial communication port.</summary>
    public SerialPortEnum ComPort { get; set; }

    /// <summary>Gets or sets the timer offset.</summary>
    public double Offset { get; set; }

    /// <summary>Gets or sets the timer drift.</summary>
    public double Drift { get; set; }
  }

  /// <summary>
  ///   A VPU.
  /// </summary>
  public class Vpu : IVpu
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="Vpu" /> class.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="name">The name.</param>
    /// <param name="configuration">The runtime configuration.</param>
    public Vpu(Guid id, string name, VpuConfiguration configuration)
    {
      Id = id;
      Name = name;
      Configuration = configuration;
    }

    /// <summary>Gets the id.</summary>
    public Guid Id { get; private set; }

    /// <summary>Gets the name.</summary>
    public string Name { get; private set; }

    /// <summary>Gets the runtime configuration.</summary>
    public VpuConfiguration Configuration { get; private set; }
  }

  /// <summary>
  ///   The VPUs of a simulation system, also found by id.
  /// </summary>
  public class VpuCollection : Collection<IVpu>
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="VpuCollection" /> class.
    /// </summary>
    /// <param name="vpus">The VPUs.</param>
    public VpuCollection(IEnumerable<IVpu> vpus) : base(vpus.ToList())
    {
    }

    /// <summary>Gets the VPU with the given id, or null if none is held.</summary>
    /// <param name="id">The id.</param>
    /// <returns>The VPU.</returns>
    public IVpu this[Guid id]
    {
      get
      {
        return this.FirstOrDefault(vpu => vpu.Id == id);
      }
    }
  }

  /// <summary>
  ///   A simulation system.
  /// </summary>
  public class SimulationSystem : ISimulationSystem
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="SimulationSystem" /> class.
    /// </summary>
    /// <param name="vpus">The VPUs.</param>
    public SimulationSystem(IEnumerable<IVpu> vpus)
    {
      Vpus = new VpuCollection(vpus);
    }

    /// <summary>Gets the VPUs.</summary>
    public VpuCollection Vpus { get; private set; }

    /// <summary>Removes the given VPU.</summary>
    /// <param name="vpu">The VPU.</param>
    public void RemoveVpu(IVpu vpu)
    {
      Vpus.Remove(vpu);
    }
  }

  /// <summary>
  ///   A simulation application.
  /// </summary>
  public class SimulationApplication : ISimulationApplication
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="SimulationApplication" /> class.
    /// </summary>
    /// <param name="simulationSystem">The simulation system, or null.</param>
    public SimulationApplication(ISimulationSystem simulationSystem)
    {
      SimulationSystem = simulationSystem;
    }

    /// <summary>Gets the simulation system, or null once the application is closed.</summary>
    public ISimulationSystem SimulationSystem { get; private set; }

    /// <summary>Closes the application.</summary>
    public void Close()
    {
      SimulationSystem = null;
    }
  }
}
