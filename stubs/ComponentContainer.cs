// Stand-in for the component container (torneTec.Veos.Common.Components.ComponentFoundation), which can't be had:
// only the members that the facade calls.
namespace torneTec.Veos.Common.Components.ComponentFoundation
{
  using System;
  using System.Linq;

  /// <summary>
  ///   Creates the components that implement a service type.
  /// </summary>
  public class ComponentContainer
  {
    /// <summary>
    ///   The default container.
    /// </summary>
    private static readonly ComponentContainer DefaultContainer = new ComponentContainer();

    /// <summary>Gets the default container.</summary>
    public static ComponentContainer Default
    {
      get
      {
        return DefaultContainer;
      }
    }

    /// <summary>
    ///   Creates the class that implements <typeparamref name="T" />, found in the assembly of <typeparamref name="T" />.
    /// </summary>
    /// <typeparam name="T">The service type.</typeparam>
    /// <returns>The component.</returns>
    public T InitiateLifeCycleForComponent<T>()
    {
      Type implementation = typeof(T).Assembly.GetTypes().First(type => type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type));
      return (T)Activator.CreateInstance(implementation);
    }
  }
}
