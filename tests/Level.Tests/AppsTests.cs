using Xunit;

namespace Level.Tests;

/// Apps의 두 작업을 이 머신이 닿는 범위에서 확인한다.
public class AppsTests
{
  [Fact]
  public void ListIsCachedWithinTenMinutes()
  {
    Assert.Same(Apps.List(), Apps.List());
  }

  [Fact]
  public void SaveIconOfUnknownIdWritesNoFile()
  {
    var outPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
    Apps.SaveIcon("no-such-program.exe", outPath);
    Assert.False(File.Exists(outPath));
  }
}
