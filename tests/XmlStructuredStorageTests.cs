using Lornevia.CommonAndInterfaces.Utility;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class XmlStructuredStorageTests
  {
    [Fact]
    public void StorageFromStringReadsAndSaves()
    {
      XmlStructuredStorage stg = XmlStructuredStorage.CreateFromString("<Root><Sonar Range=\"250\" Name=\"Main\"/></Root>");
      Assert.True(stg.EnterKey("Sonar"));
      Assert.Equal(250, stg.GetLongValue("Range", 0));
      Assert.Equal("Main", stg.GetStrValue("Name", ""));
      Assert.Equal(7, stg.GetLongValue("Missing", 7));
      stg.SetLongValue("Range", 500);
      Assert.Contains("Range=\"500\"", stg.Save());
    }
  }
}
