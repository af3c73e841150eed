namespace torneTec.Veos.Common.Components.PersistenceManagerFacade
{
  using System;

  /// <summary>
  ///   <para> Event Arguments to propagate.</para>
  /// </summary>
  public class EventArgsExtension : EventArgs
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="EventArgsExtension" /> class.
    /// </summary>
    ///
    /// <param name="message">The message.</param>
    public EventArgsExtension(string message)
    {
      // The message is stored as given. Sessions pass texts such as "File: ... modified" or
      // "File: ... deleted".
      Message = message;
    }

    /// <summary>
    ///   <para>Gets the message.</para>
    /// </summary>
    /// <value>The message.</value>
    public string Message { get; private set; }
  }
}
