// Stand-in for the persistence manager's exceptions (torneTec.Veos.Common.Components.PersistenceManager.Exceptions),
// which can't be had: only the members that the facade calls.
namespace torneTec.Veos.Common.Components.PersistenceManager.Exceptions
{
  using System;

  /// <summary>
  ///   A failure of the persistence manager.
  /// </summary>
  public class PersistenceManagerException : Exception
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="PersistenceManagerException" /> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception, or null.</param>
    public PersistenceManagerException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
