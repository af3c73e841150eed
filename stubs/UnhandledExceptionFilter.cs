// Stand-in for the core exception handling (torneTec.Veos.Common.Libraries.VeosCore.Core), which can't be had: only
// the members that the facade calls.
namespace torneTec.Veos.Common.Libraries.VeosCore.Core
{
  using System;

  /// <summary>
  ///   Reports exceptions that are not thrown on.
  /// </summary>
  public static class UnhandledExceptionFilter
  {
    /// <summary>
    ///   Writes the exception to standard error.
    /// </summary>
    /// <param name="exception">The exception.</param>
    public static void ManageExceptionWithSubmitMessage(Exception exception)
    {
      Console.Error.WriteLine(exception);
    }
  }
}
