// Stand-in for the persistence manager component (torneTec.Veos.Common.Components.PersistenceManager), which can't
// be had: only the members that the facade calls. Archives are plain XML files, as the README describes.
namespace torneTec.Veos.Common.Components.PersistenceManager
{
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Xml.Linq;

  using torneTec.Veos.Common.Components.PersistenceManager.Exceptions;
  using torneTec.Veos.Common.Libraries.VeosObjectModel;

  /// <summary>
  ///   The options applied to the persistence manager.
  /// </summary>
  public interface IPersistenceOptions
  {
    /// <summary>Gets or sets a value indicating whether the application is opened externally.</summary>
    bool OpenSimulationApplicationExternally { get; set; }

    /// <summary>Gets or sets a value indicating whether an archive is validated on load.</summary>
    bool PerformValidation { get; set; }

    /// <summary>Gets or sets a value indicating whether the options are reset after execution.</summary>
    bool ResetOptionsAfterExecution { get; set; }

    /// <summary>Gets or sets a value indicating whether messages are suppressed.</summary>
    bool SuppressMessages { get; set; }
  }

  /// <summary>
  ///   Loads and saves application archives.
  /// </summary>
  public interface IPersistenceManager
  {
    /// <summary>Creates new options with default values.</summary>
    /// <returns>The options.</returns>
    IPersistenceOptions CreateNewPersistenceSettings();

    /// <summary>Applies the options; null applies the defaults.</summary>
    /// <param name="options">The options, or null.</param>
    void ApplySettings(IPersistenceOptions options);

    /// <summary>Loads the archive at the given path.</summary>
    /// <param name="path">The path.</param>
    /// <returns>The simulation application.</returns>
    ISimulationApplication LoadArchive(string path);

    /// <summary>Saves the simulation system as the archive at the given path.</summary>
    /// <param name="path">The path.</param>
    /// <param name="system">The simulation system.</param>
    void SaveArchive(string path, ISimulationSystem system);
  }

  /// <summary>
  ///   The options applied to the persistence manager.
  /// </summary>
  public class PersistenceOptions : IPersistenceOptions
  {
    /// <summary>Gets or sets a value indicating whether the application is opened externally.</summary>
    public bool OpenSimulationApplicationExternally { get; set; }

    /// <summary>Gets or sets a value indicating whether an archive is validated on load.</summary>
    public bool PerformValidation { get; set; }

    /// <summary>Gets or sets a value indicating whether the options are reset after execution.</summary>
    public bool ResetOptionsAfterExecution { get; set; }

    /// <summary>Gets or sets a value indicating whether messages are suppressed.</summary>
    public bool SuppressMessages { get; set; }
  }

  /// <summary>
  ///   Loads and saves application archives as XML files; numbers are written culture-invariant.
  /// </summary>
  public class PersistenceManagerComponent : IPersistenceManager
  {
    /// <summary>
    ///   The options in force.
    /// </summary>
    private IPersistenceOptions options = new PersistenceOptions();

    /// <summary>Creates new options with default values.</summary>
    /// <returns>The options.</returns>
    public IPersistenceOptions CreateNewPersistenceSettings()
    {
      return new PersistenceOptions();
    }

    /// <summary>Applies the options; null applies the defaults.</summary>
    /// <param name="options">The options, or null.</param>
    public void ApplySettings(IPersistenceOptions options)
    {
      this.options = options ?? new PersistenceOptions();
    }

    /// <summary>Loads the archive at the given path.</summary>
    /// <param name="path">The path.</param>
    /// <returns>The simulation application; its simulation system is null if the archive holds none.</returns>
    public ISimulationApplication LoadArchive(string path)
    {
      XElement systemElement = XDocument.Load(path).Root.Element("SimulationSystem");
      if (systemElement == null)
      {
        return new SimulationApplication(null);
      }

      IVpu[] vpus = systemElement.Elements("Vpu").Select(element => (IVpu)new Vpu(
        (Guid)element.Attribute("Id"),
        (string)element.Attribute("Name"),
        new VpuConfiguration
        {
          ComPort = Enum.Parse<SerialPortEnum>((string)element.Attribute("ComPort")),
          Offset = (double)element.Attribute("Offset"),
          Drift = (double)element.Attribute("Drift")
        })).ToArray();

      if (options.PerformValidation)
      {
        IGrouping<Guid, IVpu> duplicate = vpus.GroupBy(vpu => vpu.Id).FirstOrDefault(group => group.Count() > 1);
        if (duplicate != null)
        {
          throw new PersistenceManagerException(string.Format(CultureInfo.InvariantCulture, "The archive '{0}' holds more than one VPU with the id '{1}'.", path, duplicate.Key), null);
        }
      }

      return new SimulationApplication(new SimulationSystem(vpus));
    }

    /// <summary>Saves the simulation system as the archive at the given path.</summary>
    /// <param name="path">The path.</param>
    /// <param name="system">The simulation system.</param>
    public void SaveArchive(string path, ISimulationSystem system)
    {
      new XDocument(new XElement(
        "SimulationApplication",
        new XElement("SimulationSystem", system.Vpus.Select(vpu => new XElement(
          "Vpu",
          new XAttribute("Id", vpu.Id),
          new XAttribute("Name", vpu.Name),
          new XAttribute("ComPort", vpu.Configuration.ComPort),
          new XAttribute("Offset", vpu.Configuration.Offset),
          new XAttribute("Drift", vpu.Configuration.Drift)))))).Save(path);
    }
  }
}
