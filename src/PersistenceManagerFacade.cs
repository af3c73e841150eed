namespace torneTec.Veos.Common.Components.PersistenceManagerFacade
{
  using System;

  using torneTec.Veos.Common.Components.PersistenceManager;
  using torneTec.Veos.Common.Libraries.VeosCore;

  using PersistenceManagerFacadeProperties = Properties.Resources;

  /// <summary>
  ///   The persistence manager facade.
  /// </summary>
  /// <remarks>
  ///   Example using this class:
  ///   <code>
  ///     using System;
  ///     using System.Collections.Generic;
  ///     using System.Linq;
  ///     using System.Text;
  ///     using System.IO;
  ///
  ///     using torneTec.Veos.Common.Components.PersistenceManagerFacade;
  ///     using torneTec.Veos.Common.Libraries.VeosObjectModel;
  ///
  ///     namespace PersistenceManagerFacadeDemo
  ///     {
  ///       public class Program
  ///       {
  ///         public static void Main (string[] args)
  ///         {
  ///           PersistenceManagerFacade facade = PersistenceManagerFacade.Default;
  ///           using (ISession session = facade.OpenApplicationFile(@"myApp/myApp.vapp"))
  ///           {
  ///             // display information of first vpu
  ///             foreach (IVpu vpu in session.SimulationSystem.Vpus)
  ///             {
  ///               Console.WriteLine("----------------------------");
  ///               Console.WriteLine("Vpu:       {0}", vpu.Name);
  ///               Console.WriteLine("ComPort:   {0}", vpu.Configuration.ComPort);
  ///               Console.WriteLine("Offset:    {0}", vpu.Configuration.Offset);
  ///               Console.WriteLine("Drift:     {0}", vpu.Configuration.Drift);
  ///               Console.WriteLine("----------------------------");
  ///
  ///               // update offset and drift
  ///               session.UpdateVpuRuntimeConfiguration(vpu, vpu.Configuration.ComPort, 10, 12);
  ///
  ///               break;
  ///             }
  ///
  ///             // display information of first vpu
  ///             foreach (IVpu vpu in session.SimulationSystem.Vpus)
  ///             {
  ///               Console.WriteLine("----------------------------");
  ///               Console.WriteLine("Vpu:       {0}", vpu.Name);
  ///               Console.WriteLine("ComPort:   {0}", vpu.Configuration.ComPort);
  ///               Console.WriteLine("Offset:    {0}", vpu.Configuration.Offset);
  ///               Console.WriteLine("Drift:     {0}", vpu.Configuration.Drift);
  ///               Console.WriteLine("----------------------------");
  ///
  ///               break;
  ///             }          
  ///           }
  ///
  ///           Console.WriteLine();
  ///           Console.WriteLine("Press any key to continue.");
  ///           Console.ReadKey();
  ///         }
  ///       }
  ///     }
  ///   </code>
  /// </remarks>
  public class PersistenceManagerFacade
  {
    /// <summary>
    ///   <para> Singleton instance of this facade.</para>
    /// </summary>
    private static volatile PersistenceManagerFacade instance; // NOSONAR

    /// <summary>
    ///   <para> Timeout for file operations.</para>
    /// </summary>
    private ulong fileSystemOperationsTimeout = Convert.ToUInt64(TimeSpan.FromMilliseconds(200).TotalMilliseconds);

    /// <summary>
    ///   <para> lock object.</para>
    /// </summary>
    private static object lockObject = new object(); // NOSONAR

    /// <summary>
    ///   <para> instance of persistence manager</para>
    /// </summary>
    private IPersistenceManager rpPersistenceManager;

    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="PersistenceManagerFacade" /> class.
    /// </summary>
    public PersistenceManagerFacade()
    { 
    }

    #endregion

    #region Public Properties

    /// <summary>
    ///   Gets the default facade.
    /// </summary>
    /// <value>
    ///   The default facade.
    /// </value>
    public static PersistenceManagerFacade Default
    {
      // Creation and read share the static lock, so concurrent first calls never produce two
      // facades; the volatile field alone would not prevent that.
      get
      {
        lock (lockObject)
        {
          // The instance is created lazily on first access and then kept for the life of the
          // process; the public constructor still lets callers build independent facades.
          if (instance == null)
          {
            instance = new PersistenceManagerFacade();
          }

          return instance;
        }
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets or sets the file system operations timeout.</para>
    /// </summary>
    /// <value>
    ///   The file system operations timeout.
    /// </value>
    public ulong FileSystemOperationsTimeout
    {
      get
      {
        // The lock is shared with Default and RpPersistenceManager, so reading the timeout can
        // wait behind a component initiation running in another thread.
        lock (lockObject)
        {
          // The value is in milliseconds and defaults to 200. Session deletion handling converts
          // it with Convert.ToInt32, so values above int.MaxValue make that conversion throw.
          return fileSystemOperationsTimeout;
        }
      }

      set
      {
        lock (lockObject)
        {
          fileSystemOperationsTimeout = value;
        }
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the internal services reference to the physical components persistence manager on-demand.</para>
    ///   <para>
    ///     Condition: The results will not be NULL reference (Nothing in Visual Basic)</para>
    /// </summary>
    internal IPersistenceManager RpPersistenceManager
    {
      get
      {
        lock (lockObject)
        {
          // The component is initiated only once per facade. Every session opened by this facade
          // shares the same persistence manager, including the settings applied to it.
          if (rpPersistenceManager == null)
          {
            // Runs under the static lock, so a slow component start-up blocks Default and
            // FileSystemOperationsTimeout for all facades until it returns.
            rpPersistenceManager = ComponentFoundation.ComponentContainer.Default.InitiateLifeCycleForComponent<IPersistenceManager>();
          }

          return rpPersistenceManager;
        }
      }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///   <para>
    ///     Opens the application file.</para>
    ///   <para>
    ///     Condition: The <paramref name="file" /> parameter must not be a null reference (Nothing in Visual Basic) </para>
    ///   <para>
    ///     Condition: The <paramref name="file" /> parameter must not refer to an empty field </para>
    ///   <para>
    ///     Condition: The results will not be NULL reference (Nothing in Visual Basic)</para>
    /// </summary>
    /// <param name="file">
    ///   The file.
    /// </param>
    /// <returns>
    ///   The session.
    /// </returns>
    public ISession OpenApplicationFile(string file)
    {
      // By default the file is validated on load.
      return OpenApplicationFile(file, false);
    }

    /// <summary>
    ///   <para>
    ///     Opens the application file.</para>
    ///   <para>
    ///     Condition: The <paramref name="file" /> parameter must not be a null reference (Nothing in Visual Basic) </para>
    ///   <para>
    ///     Condition: The <paramref name="file" /> parameter must not refer to an empty field </para>
    ///   <para>
    ///     Condition: The results will not be NULL reference (Nothing in Visual Basic)</para>
    /// </summary>
    /// <param name="file">
    ///   The file.
    /// </param>
    /// <param name="suppressValidation">
    ///   The suppress validation.
    /// </param>
    /// <returns>
    ///   The session.
    /// </returns>
    public ISession OpenApplicationFile(string file, bool suppressValidation)
    {
      // The flag is inverted here because the session takes a "validate" flag, so false means the
      // file is validated. The session loads the file and starts watching it before it returns, so
      // an unreadable file fails here.
      return new Sessions(file, !suppressValidation, RpPersistenceManager);
    }
    #endregion
  }
}
