namespace torneTec.Veos.Common.Components.PersistenceManagerFacade
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Security.Permissions;
  using System.Threading;

  using torneTec.Veos.Common.Components.PersistenceManager;
  using torneTec.Veos.Common.Components.PersistenceManager.Exceptions;
  using torneTec.Veos.Common.Libraries.VeosCore;
  using torneTec.Veos.Common.Libraries.VeosCore.Core;
  using torneTec.Veos.Common.Libraries.VeosCore.Tools;
  using torneTec.Veos.Common.Libraries.VeosObjectModel;

  using SerialPortEnum = torneTec.Veos.Common.Libraries.VeosObjectModel.SerialPortEnum;

  /// <summary>
  ///   <para>A session class for wrapping VEOS application files.</para>
  /// </summary>
  /// <remarks>
  ///   This type forms a base for managing different file types that can be read or written by VEOS components. It is not
  ///   not thread safe and may only be called by single clients.<br />
  ///   Calling IDisposable::Dispose ensures to clean up any resource, including file reference.<br />
  ///   For easy handling use a <b>using()</b> statement and the Dispose will be called automatically at the end of the
  ///   statement.<br />
  ///   <br />
  /// </remarks>
  internal class Sessions : ISession
  {
    /// <summary>
    ///   The synchronization root
    /// </summary>
    private static readonly object SynchronizationRoot = new object();

    /// <summary>
    ///   <para> The persistence manager service reference.</para>
    /// </summary>
    private readonly IPersistenceManager persistenceManager;

    /// <summary>
    ///   <para> The file watcher.</para>
    /// </summary>
    private FileSystemWatcher fileWatcher;

    /// <summary>
    ///   <para> The directory watcher.</para>
    /// </summary>
    private FileSystemWatcher dirWatcher;

    /// <summary>
    ///   <para> is disposed?.</para>
    /// </summary>
    private bool disposed;

    /// <summary>
    ///   <para> The simulation application.</para>
    /// </summary>
    private ISimulationApplication simulationApplication;

    /// <summary>
    ///   <para> The on file delete.</para>
    /// </summary>
    private EventHandler<EventArgs> onFileDelete;

    /// <summary>
    ///   <para> The on file modify.</para>
    /// </summary>
    private EventHandler<EventArgs> onFileModify;

    /// <summary>
    ///   <para>the time stamp of the last update.</para>
    /// </summary>
    private DateTime updateTimeStamp = DateTime.MinValue;

    /// <summary>
    ///   <para>whether the file has to be reloaded.</para>
    /// </summary>
    private bool isReloadNecessary = true;

    /// <summary>
    ///   Initializes a new instance of the <see cref="Sessions" /> class with a specified file by path name for the
    ///   referenced application. Suppress Validation Status is specified
    /// </summary>
    /// <param name="file">
    ///   <para> The file.</para>
    /// </param>
    /// <param name="validate">
    ///   <para> Whether the file is validated on load.</para>
    /// </param>
    /// <param name="persistenceManagerInstance">
    ///   <para> The persistence manager instance.</para>
    ///   <para>
    ///     Condition: The argument must not be a NULL reference (Nothing in Visual Basic)</para>
    /// </param>
    /// <exception cref="ArgumentNullException">
    ///   <para><paramref name="persistenceManagerInstance" />is a null reference.</para>
    /// </exception>
    /// <exception cref="PersistenceManagerException">
    ///   <para>Thrown if any unspecified failure occurred of if the exception is caused by given arguments.</para>
    /// </exception>
    public Sessions(string file, bool validate, IPersistenceManager persistenceManagerInstance)
    {
      // This is checked before the try block, so this ArgumentNullException reaches the caller
      // unwrapped, unlike failures during loading.
      if (persistenceManagerInstance == null)
      {
        throw new ArgumentNullException("persistenceManagerInstance");
      }

      try
      {
        // Both options must be set before the first load, because CreatePersistenceManagerOptions
        // reads them during ReloadApplicationFileIfNecessary.
        ResetOptionsAutomatically = true;
        ValidateOnLoad = validate;

        // refresh session
        FilePath = file;
        persistenceManager = persistenceManagerInstance;
        // isReloadNecessary starts true, so the first call always attempts a load. If the file does
        // not exist, the load is skipped silently and SimulationSystem stays null.
        ReloadApplicationFileIfNecessary();
        // The watchers are created only after loading. A path with no parent directory, or whose
        // directory has no parent, makes Directory.GetParent return null here, and the session
        // construction then fails with a wrapped exception.
        ConfigureFileSystemWatcher();
      }
      catch (Exception e)
      {
        // Exceptions already of the persistence type pass through unchanged; any other exception
        // is wrapped once, keeping its message and inner exception.
        if (e is PersistenceManagerException)
        {
          throw;
        }

        throw new PersistenceManagerException(e.Message, e);
      }
    }

    /// <summary>
    ///   Finalizes an instance of the <see cref="Sessions" /> class. 
    ///   Destructor which ensures to clean up any resource, including handle reference.
    /// </summary>
    ~Sessions()
    {
      // When called from the finalizer, only the loaded application is closed; the watchers are
      // left to their own finalization.
      Dispose(false);
    }

    #region Public events

    /// <summary>
    ///   <para> Occurs when [on file deleted].</para>
    /// </summary>
    public event EventHandler<EventArgs> OnFileDeleted
    {
      add
      {
        EventHandler<EventArgs> currentHandler = onFileDelete;
        EventHandler<EventArgs> previousHandler;
        // This is a lock-free compare-and-swap loop: if another thread changed the delegate
        // between the read and the exchange, the combine is retried on the newer value, so no
        // subscription is lost.
        do
        {
          previousHandler = currentHandler;
          var newHandler = (EventHandler<EventArgs>)Delegate.Combine(previousHandler, value);
          currentHandler = Interlocked.CompareExchange(ref onFileDelete, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }

      remove
      {
        EventHandler<EventArgs> currentHandler = onFileDelete;
        EventHandler<EventArgs> previousHandler;
        do
        {
          previousHandler = currentHandler;
          // Removing a handler that was never added leaves the list unchanged, and the exchange
          // still succeeds.
          var newHandler = (EventHandler<EventArgs>)Delegate.Remove(previousHandler, value);
          currentHandler = Interlocked.CompareExchange(ref onFileDelete, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }
    }

    /// <summary>
    ///   <para> Occurs when [on file modified].</para>
    /// </summary>
    public event EventHandler<EventArgs> OnFileModified
    {
      add
      {
        EventHandler<EventArgs> currentHandler = onFileModify;
        EventHandler<EventArgs> previousHandler;
        do
        {
          previousHandler = currentHandler;
          var newHandler = (EventHandler<EventArgs>)Delegate.Combine(previousHandler, value);
          currentHandler = Interlocked.CompareExchange(ref onFileModify, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }

      remove
      {
        EventHandler<EventArgs> currentHandler = onFileModify;
        EventHandler<EventArgs> previousHandler;
        do
        {
          previousHandler = currentHandler;
          var newHandler = (EventHandler<EventArgs>)Delegate.Remove(previousHandler, value);
          currentHandler = Interlocked.CompareExchange(ref onFileModify, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    ///   <para>Gets the file path.</para>
    /// </summary>
    public string FilePath { get; private set; }

    /// <summary>
    ///   <para> Gets the simulation system in case file was loaded successfully otherwise the value is a NULL reference.</para>
    /// </summary>
    /// <value> The simulation system. </value>
    public ISimulationSystem SimulationSystem
    {
      get
      {
        if (simulationApplication == null)
        {
          return null;
        }

        return simulationApplication.SimulationSystem;
      }
    }

    /// <summary>
    ///   <para> Gets or sets a value indicating whether [validate on load].</para>
    /// </summary>
    /// <value> <c>true</c> if [validate on load]; otherwise, <c>false</c> . </value>
    public bool ValidateOnLoad { get; set; }

    /// <summary>
    ///   <para> Gets or sets a value indicating whether this instance [reset options automatically].</para>
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance [reset options automatically]; otherwise, <c>false</c> .
    /// </value>
    public bool ResetOptionsAutomatically { get; set; }
    #endregion

    #region Properties

    /// <summary>
    ///   <para>
    ///   Gets a value indicating whether the file has to be reloaded.</para>
    /// </summary>
    /// <value>
    /// <c>true</c> if the file has to be reloaded; otherwise, <c>false</c> .
    /// </value>
    protected bool IsReloadNecessary
    {
      get
      {
        lock (SynchronizationRoot)
        {
          // A file that appeared after a load found nothing, or a file that vanished after a
          // successful load, both count as needing a reload.
          if (SimulationSystem == null && File.Exists(FilePath))
          {
            return true;
          }

          if (SimulationSystem != null && !File.Exists(FilePath))
          {
            return true;
          }

          // Besides the watcher flag, a last-write time newer than the one recorded at load time
          // forces a reload, which catches edits the watchers missed.
          return isReloadNecessary || (File.GetLastWriteTimeUtc(FilePath) > updateTimeStamp);
        }
      }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///   <para>
    ///     Gets the file consistency hash, a code value computed over the whole file contents.
    ///   </para>
    /// </summary>
    /// <returns>The file consistency hash, or an empty string if the file does not exist.</returns>
    public string GetFileConsistencyHash()
    {
      lock (SynchronizationRoot)
      {
        // For a missing file this returns an empty string rather than throwing.
        if (!File.Exists(FilePath))
        {
          return string.Empty;
        }

        return HashingHelper.CreateHashForFileReference(FilePath);
      }
    }
    /// <summary>
    ///   <para>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</para>
    /// </summary>
    public void Dispose()
    {
      // Suppressing finalization after the full dispose keeps the finalizer from closing the
      // application a second time.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    ///   <para> Re-Loads the SimulationSystem in case file has been changed externally, e.g. file deleted or updated.</para>
    /// </summary>
    public void RefreshSimulationSystem()
    {
      lock (SynchronizationRoot)
      {
        try
        {
          // ensure SimulationSystem is up to date
          ReloadApplicationFileIfNecessary();
        }
        catch (Exception e)
        {
          if (e is PersistenceManagerException)
          {
            throw;
          }

          throw new PersistenceManagerException(e.Message, e);
        }
      }
    }

    /// <summary>
    ///   <para> Removes the given Vpu.</para>
    ///   <para> AsyncAccess
    ///     :  No additional synchronization information supplied. See the type documentation for a general description of
    ///     synchronization requirements.
    ///   </para>
    /// </summary>
    /// <param name="vpuId"> the vpu id. </param>
    /// <returns> <c>true</c> if any vpu was removed; otherwise, <c>false</c> .</returns>
    public bool RemoveVpu(params Guid[] vpuId)
    {
      lock (SynchronizationRoot)
      {
        // reload application file if necessary
        try
        {
          // ensure SimulationSystem is up to date
          ReloadApplicationFileIfNecessary();

          bool hasChanged = false;
          // Unknown ids are skipped. The file is rewritten only if at least one vpu matched; an
          // empty array returns false without saving.
          foreach (Guid id in vpuId)
          {
            IVpu vpu = SimulationSystem.Vpus.FirstOrDefault(candidate => candidate.Id == id);
            if (vpu != null)
            {
              SimulationSystem.RemoveVpu(vpu);
              hasChanged = true;
            }
          }

          if (hasChanged)
          {
            ModifyAndReloadSimulationApplication();
            return true;
          }

          return false;
        }
        catch (Exception e)
        {
          if (e is PersistenceManagerException)
          {
            throw;
          }

          throw new PersistenceManagerException(e.Message, e);
        }
      }
    }

    /// <summary>
    ///   <para> Removes the specified Vpu or Vpus configured in this simulation system.</para>
    ///   <para> AsyncAccess
    ///     :  No additional synchronization information supplied. See the type documentation for a general description of
    ///     synchronization requirements.
    ///   </para>
    /// </summary>
    /// <param name="vpu"> the vpu elements. </param>
    /// <returns> <c>true</c> if any vpu was removed; otherwise, <c>false</c> .</returns>
    public bool RemoveVpu(params IVpu[] vpu)
    {
      lock (SynchronizationRoot)
      {
        // reload application file if necessary
        try
        {
          // ensure SimulationSystem is up to date
          ReloadApplicationFileIfNecessary();

          bool hasChanged = false;
          // Elements that this system does not hold are skipped. The file is rewritten only if at
          // least one element was removed.
          foreach (IVpu toBeDeleted in vpu)
          {
            if (SimulationSystem.Vpus.Contains(toBeDeleted))
            {
              SimulationSystem.RemoveVpu(toBeDeleted);
              hasChanged = true;
            }
          }

          if (hasChanged)
          {
            ModifyAndReloadSimulationApplication();
            return true;
          }

          return false;
        }
        catch (Exception e)
        {
          if (e is PersistenceManagerException)
          {
            throw;
          }

          throw new PersistenceManagerException(e.Message, e);
        }
      }
    }

    /// <summary>
    ///   <para>
    ///     Updates the runtime configuration for a given vpu in this simulation system.</para>
    ///   <para> AsyncAccess
    ///     :  No additional synchronization information supplied. See the type documentation for a general description of
    ///     synchronization requirements.
    ///   </para>
    /// </summary>
    /// <param name="vpuId"> The id of the target VPU object. </param>
    /// <param name="serialCommunicationPortId"> The desired SerialCommunicationPort id, e.g. 1 for the first serial port. </param>
    /// <param name="timerOffset"> The timer offset. </param>
    /// <param name="timerDrift"> The timer drift. </param>
    /// <returns> <c>true</c> if update was successful; otherwise, <c>false</c> is returned if <paramref name="vpuId"/> does not exist. </returns>
    public bool UpdateVpuRuntimeConfiguration(Guid vpuId, byte serialCommunicationPortId, double timerOffset, double timerDrift)
    {
      lock (SynchronizationRoot)
      {
        // reload application file if necessary
        try
        {
          // ensure SimulationSystem is up to date
          ReloadApplicationFileIfNecessary();

          IVpu vpu = SimulationSystem.Vpus[vpuId];
          // A missing id returns false without saving, as does a configuration rejected by
          // UpdateVpuRuntimeConfigurationInternal.
          bool hasChanged = null != vpu;
          if (hasChanged)
          {
            hasChanged = UpdateVpuRuntimeConfigurationInternal(vpu, serialCommunicationPortId, timerOffset, timerDrift);
          }

          if (hasChanged)
          {
            ModifyAndReloadSimulationApplication();
          }

          return hasChanged;
        }
        catch (Exception e)
        {
          if (e is PersistenceManagerException)
          {
            throw;
          }

          throw new PersistenceManagerException(e.Message, e);
        }
      }
    }

    /// <summary>
    ///   <para>
    ///     Updates the runtime configuration for a given Vpu in this simulation system.</para>
    ///   <para> AsyncAccess
    ///     :  No additional synchronization information supplied. See the type documentation for a general description of
    ///     synchronization requirements.
    ///   </para>
    /// </summary>
    /// <param name="vpu"> The target vpu element. </param>
    /// <param name="serialCommunicationPortId"> The serial communication port id. </param>
    /// <param name="timerOffset"> The timer offset. </param>
    /// <param name="timerDrift"> The timer drift. </param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c> .</returns>
    public bool UpdateVpuRuntimeConfiguration(IVpu vpu, byte serialCommunicationPortId, double timerOffset, double timerDrift)
    {
      lock (SynchronizationRoot)
      {
        // reload application file if necessary
        try
        {
          // ensure SimulationSystem is up to date
          ReloadApplicationFileIfNecessary();

          // Only a vpu contained in the freshly reloaded system is accepted; an instance from an
          // earlier load may no longer be found after the file was reloaded.
          bool hasChanged = vpu != null && SimulationSystem.Vpus.Contains(vpu);
          if (hasChanged)
          {
            hasChanged = UpdateVpuRuntimeConfigurationInternal(vpu, serialCommunicationPortId, timerOffset, timerDrift);
          }

          if (hasChanged)
          {
            ModifyAndReloadSimulationApplication();
          }

          return hasChanged;
        }
        catch (Exception e)
        {
          if (e is PersistenceManagerException)
          {
            throw;
          }

          throw new PersistenceManagerException(e.Message, e);
        }
      }
    }

    /// <summary>
    ///   <para> Releases all resources used by the Component. </para>
    /// </summary>
    /// <param name="disposing">
    ///   <para> A value indicating whether the invocation is made from ::Dispose. </para>
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
      lock (SynchronizationRoot)
      {
        // The disposed flag makes repeated Dispose calls do nothing after the first.
        if (!disposed)
        {
          if (simulationApplication != null)
          {
            simulationApplication.Close();
          }

          if (disposing)
          {
            InvalidateFileSystemWatcher();
          }

          disposed = true;
        }
      }
    }

    /// <summary>
    ///   <para> Releases the file system watchers.</para>
    /// </summary>
    private void InvalidateFileSystemWatcher()
    {
      lock (SynchronizationRoot)
      {
        try
        {
          // Disposal failures are swallowed so that both watchers are always released and cleared,
          // even if one of them was never created.
          fileWatcher.Dispose();
        }
        catch (Exception)
        {
          // do not rethrow
        }

        fileWatcher = null;
        try
        {
          dirWatcher.Dispose();
        }
        catch (Exception)
        {
          // do not rethrow
        }

        dirWatcher = null;
      }
    }

    private bool UpdateVpuRuntimeConfigurationInternal(IVpu vpu, byte serialCommunicationPortId, double timerOffset, double timerDrift)
    {
      lock (SynchronizationRoot)
      {
        if (vpu == null || vpu.Configuration == null)
        {
          return false;
        }

        // update serial communication port
        SerialPortEnum serialCommPort = SerialPortEnum.Serial1;
        // The port is derived from the name of Serial1 by replacing the "1" with the given id. For
        // example, id 3 gives "Serial3", which is parsed only if that member exists. Id 0 gives
        // "Serial0", and Enum.TryParse also accepts purely numeric names.
        string newPortName = Enum.GetName(typeof(SerialPortEnum), SerialPortEnum.Serial1);
        newPortName = newPortName.Replace("1", Convert.ToString(serialCommunicationPortId));
        if (Enum.TryParse(newPortName, out serialCommPort))
        {
          // update offset and drift properties only with an accepted port.
          vpu.Configuration.Drift = timerDrift;
          vpu.Configuration.Offset = timerOffset;
          vpu.Configuration.ComPort = serialCommPort;
        }
        else
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    ///   <para> Reloads the application file if necessary.</para>
    /// </summary>
    /// <exception cref="InvalidOperationException">
    ///   <para> The loaded application file holds no simulation system.</para>
    /// </exception>
    private void ReloadApplicationFileIfNecessary()
    {
      lock (SynchronizationRoot)
      {
        // Skips the load entirely while the loaded state is known to match the file on disk.
        if (!IsReloadNecessary)
        {
          return;
        }

        // A missing file is not an error here. The previously loaded application, if any, stays in
        // memory.
        if (!File.Exists(FilePath))
        {
          return;
        }

        IPersistenceOptions options = CreatePersistenceManagerOptions();

        // Options are applied to the shared persistence manager right before the load, because
        // saving clears them with ApplySettings(null).
        persistenceManager.ApplySettings(options);

        if (simulationApplication != null)
        {
          // The previous application is closed before the replacement is loaded, so only one is
          // held open at a time.
          simulationApplication.Close();
        }

        simulationApplication = persistenceManager.LoadArchive(FilePath);

        if (simulationApplication.SimulationSystem == null)
        {
          throw new InvalidOperationException(string.Format(Properties.Resources.Sessions_ReloadApplicationFileIfNecessary_FileAccessError, FilePath));
        }

        // no need to reload again unless file has been externally modified...
        isReloadNecessary = false;
        // Recording the file time after a load lets IsReloadNecessary detect later external writes.
        updateTimeStamp = File.GetLastWriteTimeUtc(FilePath);
      }
    }

    /// <summary>
    ///   <para> Modifies the and reload simulation application.</para>
    /// </summary>
    private void ModifyAndReloadSimulationApplication()
    {
      lock (SynchronizationRoot)
      {
        try
        {
          // disable watcher to avoid enless re-loading loops
          DisableWatcher(fileWatcher);
          DisableWatcher(dirWatcher);
          // Settings are cleared before saving so that no load options apply to the write.
          persistenceManager.ApplySettings(null);
          persistenceManager.SaveArchive(FilePath, SimulationSystem);

          updateTimeStamp = File.GetLastWriteTimeUtc(FilePath);

          // ensure SimulationSystem is up to date
          ReloadApplicationFileIfNecessary();
        }
        finally
        {
          // The watchers are re-enabled even if the save or reload throws. These calls assume the
          // watchers have not been disposed.
          EnableWatcher(fileWatcher);
          EnableWatcher(dirWatcher);
        }
      }
    }

    /// <summary>
    ///   <para> Creates the persistence manager options.</para>
    /// </summary>
    /// <returns>
    ///   <para>
    ///     Condition: The results will not be NULL reference (Nothing in Visual Basic)</para>
    /// </returns>
    private IPersistenceOptions CreatePersistenceManagerOptions()
    {
      IPersistenceOptions options = persistenceManager.CreateNewPersistenceSettings();
      options.OpenSimulationApplicationExternally = true;
      options.PerformValidation = ValidateOnLoad;
      options.ResetOptionsAfterExecution = ResetOptionsAutomatically;
      options.SuppressMessages = false;
      return options;
    }

    /// <summary>
    ///   <para> Raises the <see cref="OnFileDeleted" /> event.</para>
    /// </summary>
    /// <param name="message"> The message. </param>
    private void DoOnFileDeleted(string message)
    {
      lock (SynchronizationRoot)
      {
        // Handlers run under the session lock and on the watcher's thread. A handler that calls
        // back into the session on another thread would block; a handler exception is reported,
        // not thrown.
        if (onFileDelete != null)
        {
          try
          {
            onFileDelete(this, new EventArgsExtension(message));
          }
          catch (Exception ex)
          {
            UnhandledExceptionFilter.ManageExceptionWithSubmitMessage(ex);
          }
        }
      }
    }

    /// <summary>
    ///   <para> Raises the <see cref="OnFileModified" /> event.</para>
    /// </summary>
    /// <param name="message"> The message. </param>
    private void DoOnFileModified(string message)
    {
      lock (SynchronizationRoot)
      {
        if (onFileModify != null)
        {
          try
          {
            onFileModify(this, new EventArgsExtension(message));
          }
          catch (Exception ex)
          {
            UnhandledExceptionFilter.ManageExceptionWithSubmitMessage(ex);
          }
        }
      }
    }

    /// <summary>
    ///   <para> Configures the file system watcher.</para>
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    private void ConfigureFileSystemWatcher()
    {
      string path = FilePath;
      FileInfo fileInfo = new FileInfo(path);
      // The file watcher observes the file's own directory, and the directory watcher observes the
      // grandparent directory, so a deletion or rename of the containing folder is also seen.
      string parentFileDir = Directory.GetParent(path).FullName;
      string grandparentDir = Directory.GetParent(parentFileDir).FullName;

      fileWatcher = new FileSystemWatcher();

      // Get  directory informations.
      fileWatcher.Path = parentFileDir;

      // Watch for changes in specific file.
      fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
      // Only events for the exact file name pass the filter.
      fileWatcher.Filter = fileInfo.Name;

      // Add event handlers.
      fileWatcher.Changed += OnChanged;

      // initialize file watcher properties
      InitWatcherProperties(fileWatcher);

      dirWatcher = new FileSystemWatcher();

      // Get  directory informations.
      dirWatcher.Path = grandparentDir;

      // Watch for changes of the containing directory.
      dirWatcher.NotifyFilter = NotifyFilters.DirectoryName;

      // Watch the containing directory only.
      dirWatcher.Filter = Directory.GetParent(path).Name;

      // initialize dir watcher properties
      InitWatcherProperties(dirWatcher);
    }

    /// <summary>
    ///   <para> Inits the watcher properties.</para>
    /// </summary>
    /// <param name="watcher"> The watcher. </param>
    private void InitWatcherProperties(FileSystemWatcher watcher)
    {
      // Both watchers also watch subdirectories. The directory watcher only receives Deleted and
      // Renamed events and has no Changed handler.
      watcher.IncludeSubdirectories = true;
      watcher.Deleted += OnDeleted;
      watcher.Renamed += OnRenamed;

      // enable raising events
      EnableWatcher(watcher);
    }

    /// <summary>
    ///   <para>
    ///     Enables watching file structure of referenced application file.</para>
    /// </summary>
    /// <param name="watcher"> The watcher. </param>
    private void EnableWatcher(FileSystemWatcher watcher)
    {
      watcher.EnableRaisingEvents = true;
    }

    /// <summary>
    ///   <para> Disables watching file structure of referenced application file.</para>
    /// </summary>
    /// <param name="watcher"> The watcher. </param>
    private void DisableWatcher(FileSystemWatcher watcher)
    {
      watcher.EnableRaisingEvents = false;
    }

    /// <summary>
    ///   <para> Handles the OnChange event of the file system watcher.</para>
    /// </summary>
    /// <param name="source">
    ///   <para> The source.</para>
    /// </param>
    /// <param name="e">
    ///   <para> The <see cref="FileSystemEventArgs" /> instance containing the event data.</para>
    /// </param>
    private void OnChanged(object source, FileSystemEventArgs e)
    {
      lock (SynchronizationRoot)
      {
        DoOnFileModified(string.Format("File: {0} modified ", e.FullPath));

        // The change is reported first and then marked for reload, so the next session call
        // reloads the file.
        isReloadNecessary = true;
      }
    }

    /// <summary>
    ///   <para> Handles the OnRemove event of the file system watcher. </para>
    /// </summary>
    /// <param name="source">
    ///   <para> The source.</para>
    /// </param>
    /// <param name="e">
    ///   <para> The <see cref="FileSystemEventArgs" /> instance containing the event data.</para>
    /// </param>
    private void OnDeleted(object source, FileSystemEventArgs e)
    {
      lock (SynchronizationRoot)
      {
        WaitForChangedResult changed = new WaitForChangedResult { TimedOut = true };

        if (source is FileSystemWatcher)
        {
          FileSystemWatcher watcher = (FileSystemWatcher)source;
          try
          {
            // A deletion may be part of a save that re-creates the file. Waiting up to the facade
            // timeout (200 ms by default) for a create or rename lets such a save be reported as a
            // modification instead of a deletion. The wait runs while the session lock is held.
            changed = watcher.WaitForChanged(WatcherChangeTypes.Created | WatcherChangeTypes.Renamed, Convert.ToInt32(PersistenceManagerFacade.Default.FileSystemOperationsTimeout));
          }
          catch (Exception ex)
          {
            // A watcher disposed during the wait is rebuilt, and the event is then always reported
            // as a deletion.
            if (ex is ObjectDisposedException)
            {
              try
              {
                // re-loads watcher if watching state of FileWatcher has changed
                InvalidateFileSystemWatcher();
                ConfigureFileSystemWatcher();
              }
              catch (Exception childEx)
              {
                UnhandledExceptionFilter.ManageExceptionWithSubmitMessage(childEx);
              }
            }

            DoOnFileDeleted(string.Format("File: {0} deleted ", e.FullPath));
            return;
          }
        }

        // When a replacement appears within the timeout, a report is still made if the file state
        // differs from what was loaded. Whether the path exists now decides between a deletion and
        // a modification report.
        if (changed.TimedOut || IsReloadNecessary)
        {
          if (!File.Exists(e.FullPath))
          {
            DoOnFileDeleted(string.Format("File: {0} deleted ", e.FullPath));
          }
          else
          {
            DoOnFileModified(string.Format("File: {0} modified ", e.FullPath));
          }
        }

        isReloadNecessary = true;
      }
    }

    /// <summary>
    ///   <para>Handles the OnRename event of the file system watcher.</para>
    /// </summary>
    /// <param name="source">
    ///   <para> The source.</para>
    /// </param>
    /// <param name="e">
    ///   <para> The <see cref="RenamedEventArgs" /> instance containing the event data.</para>
    /// </param>
    private void OnRenamed(object source, RenamedEventArgs e)
    {
      lock (SynchronizationRoot)
      {
        // a rename is reported as deletion, e.g. on deletion or re-creation of a temp file
        DoOnFileDeleted(string.Format("File: {0} renamed to {1}", e.OldFullPath, e.FullPath));

        isReloadNecessary = true;
      }
    }

    #endregion
  }
}
