/*
 * Checks sessions opened by the default facade against real files: each test gets a fresh
 * temporary folder with an application file holding two VPUs, written in the constructor and
 * deleted in Dispose. Tests open sessions on that file, call reads, updates, removals, hashing and
 * refresh, and check the session's objects, the file's text or a second session's view of it. The
 * watching tests turn the session's events into awaitable tasks with a timeout, so a missing event
 * fails with TimeoutException instead of hanging.
 */
namespace torneTec.Veos.Common.Components.PersistenceManagerFacade.Tests
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;

  using torneTec.Veos.Common.Components.PersistenceManager.Exceptions;
  using torneTec.Veos.Common.Libraries.VeosObjectModel;

  using Xunit;

  /// <summary>
  ///   Tests of the sessions that <see cref="PersistenceManagerFacade.Default" /> opens, each on a file of its own.
  /// </summary>
  public class SessionTests : IDisposable
  {
    /// <summary>The id of the first VPU.</summary>
    private static readonly Guid FirstId = new Guid("3f2a1c4e-8b7d-4e21-9a5f-0c6d2e8b1a47");

    /// <summary>The id of the second VPU.</summary>
    private static readonly Guid SecondId = new Guid("a9e4d0b2-51c3-4f8e-b276-4d1f9c3e7a05");

    /// <summary>How long an event is waited for.</summary>
    private static readonly TimeSpan EventTimeout = TimeSpan.FromSeconds(10);

    /// <summary>The temporary folder of this test.</summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    /// <summary>The application file, in a subfolder of its own.</summary>
    private readonly string file;

    /// <summary>
    ///   Initializes a new instance of the <see cref="SessionTests" /> class.
    /// </summary>
    public SessionTests()
    {
      // xUnit builds a new instance for each test, so every test works on its own random folder
      // and never sees another test's writes.
      file = Path.Combine(root, "app", "app.vapp");
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      // The first VPU gets Offset 0.5 and Drift 0.5 because the helper writes one number into both
      // attributes; the second gets 0 for both.
      WriteApplication(Vpu(FirstId, "First", "Serial1", "0.5"), Vpu(SecondId, "Second", "Serial2", "0"));
    }

    /// <summary>Deletes the temporary folder.</summary>
    public void Dispose()
    {
      // The recursive delete also removes the app subfolder and any file a test left behind.
      Directory.Delete(root, true);
    }

    [Fact]
    public void OpenReadsTheSimulationSystem()
    {
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        Assert.Equal(new[] { FirstId, SecondId }, session.SimulationSystem.Vpus.Select(vpu => vpu.Id));
        IVpu first = session.SimulationSystem.Vpus.First();
        Assert.Equal("First", first.Name);
        Assert.Equal(SerialPortEnum.Serial1, first.Configuration.ComPort);
        Assert.Equal(0.5, first.Configuration.Offset);
        Assert.Equal(0.5, first.Configuration.Drift);
      }

      // The file named here does not exist; the test expects the session to open anyway, with a
      // null simulation system.
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(Path.Combine(root, "app", "none.vapp")))
      {
        Assert.Null(session.SimulationSystem);
      }
    }

    [Fact]
    public void ValidationRefusesDuplicateIdsUnlessSuppressed()
    {
      // Both elements share FirstId, which is the case the loader's validation looks for.
      WriteApplication(Vpu(FirstId, "First", "Serial1", "0"), Vpu(FirstId, "Copy", "Serial2", "0"));

      // The message must name the duplicated id, which the loader formats into its text.
      var error = Assert.Throws<PersistenceManagerException>(() => PersistenceManagerFacade.Default.OpenApplicationFile(file));
      Assert.Contains(FirstId.ToString(), error.Message);
      // Passing true as the second argument opens the file without the duplicate check, so both
      // VPUs load.
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file, true))
      {
        Assert.Equal(2, session.SimulationSystem.Vpus.Count());
      }
    }

    [Fact]
    public void OpenRefusesAnArchiveWithoutSystemAndAFileThatIsNotXml()
    {
      // The root element has no SimulationSystem child, so the loader returns an application whose
      // system is null.
      File.WriteAllText(file, "<SimulationApplication />");
      var error = Assert.Throws<PersistenceManagerException>(() => PersistenceManagerFacade.Default.OpenApplicationFile(file));
      // The message is compared in full, so any change to its wording breaks this assertion.
      Assert.Equal(string.Format("The file '{0}' exists but can not be accessed. Please check accesibility of this file.", file), error.Message);

      File.WriteAllText(file, "not xml");
      // Text that is not XML makes the XML parser throw; the test expects that failure as a
      // PersistenceManagerException.
      Assert.Throws<PersistenceManagerException>(() => PersistenceManagerFacade.Default.OpenApplicationFile(file));
    }

    [Fact]
    public void UpdateByIdIsSavedAndSeenByASecondSession()
    {
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        // Port 3 maps by cast to Serial3, which the second session reads back from the file.
        Assert.True(session.UpdateVpuRuntimeConfiguration(SecondId, 3, 1.5, -2));
      }

      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        VpuConfiguration configuration = session.SimulationSystem.Vpus[SecondId].Configuration;
        Assert.Equal(SerialPortEnum.Serial3, configuration.ComPort);
        Assert.Equal(1.5, configuration.Offset);
        Assert.Equal(-2, configuration.Drift);
      }
    }

    [Fact]
    public void UpdateThroughAVpuWorksAfterAReadOfTheFile()
    {
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        IVpu vpu = session.SimulationSystem.Vpus.First();
        // Reading the hash touches the file between opening and updating; the update through the
        // VPU object must still succeed afterwards.
        session.GetFileConsistencyHash();

        Assert.True(session.UpdateVpuRuntimeConfiguration(vpu, 4, 10, 12));
      }

      // Enum values are written by member name and numbers culture-invariant, so 10 appears as
      // "10".
      Assert.Contains("ComPort=\"Serial4\" Offset=\"10\" Drift=\"12\"", File.ReadAllText(file));
    }

    [Fact]
    public void UpdateRefusesAnUnknownIdAndAPortWithoutMember()
    {
      string before = File.ReadAllText(file);
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        Assert.False(session.UpdateVpuRuntimeConfiguration(Guid.NewGuid(), 1, 10, 12));
        // Port 5 has no SerialPortEnum member, so the call is refused just like the unknown id.
        Assert.False(session.UpdateVpuRuntimeConfiguration(FirstId, 5, 10, 12));
        Assert.Equal(before, File.ReadAllText(file));
        Assert.True(session.UpdateVpuRuntimeConfiguration(SecondId, 2, 0, 0));
      }

      // The first VPU keeps its original attributes, so neither refused call touched it.
      Assert.Contains("ComPort=\"Serial1\" Offset=\"0.5\" Drift=\"0.5\"", File.ReadAllText(file));
    }

    [Fact]
    public void RemoveVpuByIdAndByVpu()
    {
      using (ISession other = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        string before = File.ReadAllText(file);
        // The VPU object belongs to the other session's system, so the removal is refused even
        // though its id is in the file.
        Assert.False(session.RemoveVpu(other.SimulationSystem.Vpus.First()));
        Assert.Equal(before, File.ReadAllText(file));

        Assert.True(session.RemoveVpu(FirstId));
        // Single also asserts that exactly one VPU was left after removing by id.
        Assert.True(session.RemoveVpu(session.SimulationSystem.Vpus.Single()));
      }

      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        // An empty SimulationSystem element loads as an empty collection, not as a null system.
        Assert.Empty(session.SimulationSystem.Vpus);
      }
    }

    [Fact]
    public void HashFollowsTheFileContents()
    {
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        string hash = session.GetFileConsistencyHash();
        Assert.NotEmpty(hash);

        session.UpdateVpuRuntimeConfiguration(FirstId, 2, 1, 1);
        Assert.NotEqual(hash, session.GetFileConsistencyHash());

        File.Delete(file);
        // Once the file is gone, the hash comes back as an empty string rather than as an
        // exception.
        Assert.Empty(session.GetFileConsistencyHash());
      }
    }

    [Fact]
    public async Task WatchingReportsOutsideChangesAndRefreshReloads()
    {
      // Continuations run asynchronously, so awaiting code does not run inline on the thread that
      // raises the event.
      var modified = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
      var deleted = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
      using (ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file))
      {
        // One write can raise an event more than once; TrySetResult ignores repeats where
        // SetResult would throw.
        session.OnFileModified += (sender, e) => modified.TrySetResult(((EventArgsExtension)e).Message);
        session.OnFileDeleted += (sender, e) => deleted.TrySetResult(((EventArgsExtension)e).Message);

        WriteApplication(Vpu(FirstId, "Renamed", "Serial1", "0"));
        Assert.Contains(file, await modified.Task.WaitAsync(EventTimeout));
        // The test reloads explicitly before it checks the renamed VPU.
        session.RefreshSimulationSystem();
        Assert.Equal("Renamed", session.SimulationSystem.Vpus.Single().Name);

        File.Delete(file);
        await deleted.Task.WaitAsync(EventTimeout);
      }
    }

    [Fact]
    public async Task DisposeClosesTheApplicationAndTheWatchers()
    {
      var modified = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
      ISession session = PersistenceManagerFacade.Default.OpenApplicationFile(file);
      session.OnFileModified += (sender, e) => modified.TrySetResult(((EventArgsExtension)e).Message);

      session.Dispose();
      WriteApplication();

      Assert.Null(session.SimulationSystem);
      // After Dispose, the write must raise no event, so waiting one second has to end in a
      // timeout.
      await Assert.ThrowsAsync<TimeoutException>(() => modified.Task.WaitAsync(TimeSpan.FromSeconds(1)));
    }

    /// <summary>Gives the archive element of a VPU.</summary>
    private static string Vpu(Guid id, string name, string comPort, string number)
    {
      // Placeholder 3 fills both Offset and Drift, so for example "0.5" sets both attributes to
      // 0.5.
      return string.Format("<Vpu Id=\"{0}\" Name=\"{1}\" ComPort=\"{2}\" Offset=\"{3}\" Drift=\"{3}\" />", id, name, comPort, number);
    }

    /// <summary>Writes the application file with the given VPU elements.</summary>
    private void WriteApplication(params string[] vpus)
    {
      // The whole file is overwritten each time; with no arguments it writes an empty
      // SimulationSystem.
      File.WriteAllText(file, "<SimulationApplication><SimulationSystem>" + string.Concat(vpus) + "</SimulationSystem></SimulationApplication>");
    }
  }
}
