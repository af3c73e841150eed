namespace torneTec.Veos.Common.Components.PersistenceManagerFacade
{
  using System;

  using torneTec.Veos.Common.Components.PersistenceManager.Exceptions;
  using torneTec.Veos.Common.Libraries.VeosObjectModel;

  /// <summary>
  ///   <para>A session class for wrapping VEOS file types.</para>
  /// </summary>
  /// <remarks>
  ///   This type forms a base for managing different file types that can be read or written by VEOS components. It is not
  ///   not thread safe and may only be called by single clients.<br />
  ///   Calling IDisposable::Dispose ensures to clean up any resource, including file reference.<br />
  ///   For easy handling use a <b>using()</b> statement and the Dispose will be called automatically at the end of the
  ///   statement.<br />
  ///   <br />
  /// </remarks>
  public interface ISession : IDisposable
  {
    #region public events

    /// <summary>
    ///   <para> Occurs when [on file deleted].</para>
    /// </summary>
    event EventHandler<EventArgs> OnFileDeleted;

    /// <summary>
    ///   <para> Occurs when [on file modified].</para>
    /// </summary>
    event EventHandler<EventArgs> OnFileModified;

    #endregion

    #region properties

    /// <summary>
    ///   <para>Gets the file path.</para>
    /// </summary>
    string FilePath { get; }

    /// <summary>
    ///   <para> Gets the simulation system in case file was loaded successfully otherwise the value is a NULL reference.</para>
    /// </summary>
    /// <value> The simulation system. </value>
    ISimulationSystem SimulationSystem { get; }

    /// <summary>
    ///   <para> Gets or sets a value indicating whether [validate on load].</para>
    /// </summary>
    /// <value> <c>true</c> if [validate on load]; otherwise, <c>false</c> . </value>
    bool ValidateOnLoad { get; set; }

    /// <summary>
    ///   <para> Gets or sets a value indicating whether this instance [reset options automatically].</para>
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance [reset options automatically]; otherwise, <c>false</c> .
    /// </value>
    bool ResetOptionsAutomatically { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///   <para>
    ///     Gets the file consistency hash, a code value computed over the whole file contents.
    ///   </para>
    /// </summary>
    /// <returns>The file consistency hash, or an empty string if the file does not exist.</returns>
    string GetFileConsistencyHash();

    /// <summary>
    ///   <para>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</para>
    /// </summary>
    void Dispose();

    /// <summary>
    ///   <para> Re-Loads the SimulationSystem in case file has been changed externally, e.g. file deleted or updated.</para>
    /// </summary>
    void RefreshSimulationSystem();

    /// <summary>
    ///   <para> Removes the given Vpu.</para>
    ///   <para> AsyncAccess
    ///     :  No additional synchronization information supplied. See the type documentation for a general description of
    ///     synchronization requirements.
    ///   </para>
    /// </summary>
    /// <param name="vpuId"> the vpu ids. </param>
    /// <returns> <c>true</c> if any vpu was removed; otherwise, <c>false</c> .</returns>
    bool RemoveVpu(params Guid[] vpuId);

    /// <summary>
    ///   <para> Removes the specified Vpu or Vpus configured in this simulation system.</para>
    ///   <para> AsyncAccess
    ///     :  No additional synchronization information supplied. See the type documentation for a general description of
    ///     synchronization requirements.
    ///   </para>
    /// </summary>
    /// <param name="vpu"> the vpu element. </param>
    /// <returns> <c>true</c> if any vpu was removed; otherwise, <c>false</c> .</returns>
    bool RemoveVpu(params IVpu[] vpu);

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
    bool UpdateVpuRuntimeConfiguration(Guid vpuId, byte serialCommunicationPortId, double timerOffset, double timerDrift);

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
    bool UpdateVpuRuntimeConfiguration(IVpu vpu, byte serialCommunicationPortId, double timerOffset, double timerDrift);
    #endregion
  }
}
