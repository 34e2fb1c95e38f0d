using System.IO;
using ElbeBex.Core;

namespace Tests.Shared
{
  /// <summary>The program's data folder (the user store acc.acc) in a folder of the test's.</summary>
  public class TestAppInfo : IAppInfo
  {
    public TestAppInfo(string folder)
    {
      AppDataFolder = folder;
      AuthFilePath = Path.Combine(folder, "acc.acc");
    }

    public string AppTitle => "Tests";
    public string AppDataFolder { get; }
    public string AuthFilePath { get; }
  }
}
