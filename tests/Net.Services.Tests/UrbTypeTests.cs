/*
 * Checks a UrbType wrapper written like generated ones. Each property reads or writes an integer
 * item of the wrapped struct instance directly, so writes through the wrapper show up in the
 * instance, and a wrapper over a clone changes independently.
 */
using Tormeno.Net.Desc;
using Xunit;

namespace Net.Services.Tests
{
  [Collection("net")]
  public class UrbTypeTests
  {
    readonly NetFixture net;

    public UrbTypeTests(NetFixture net)
    {
      this.net = net;
    }

    /// <summary>
    /// A wrapper in the generated style over struct NsTestDevice.Sample.
    /// </summary>
    class Sample : UrbType
    {
      public Sample(Instance instance) : base(instance) { }

      public long Mode
      {
        // Each access looks the item up by name in the wrapped instance and holds no value of its
        // own.
        get { return ((IntegerInstance)_instance.getItem("mode")).IntegerValue; }
        set { ((IntegerInstance)_instance.getItem("mode")).IntegerValue = value; }
      }

      public long Level
      {
        get { return ((IntegerInstance)_instance.getItem("level")).IntegerValue; }
        set { ((IntegerInstance)_instance.getItem("level")).IntegerValue = value; }
      }
    }

    [Fact]
    public void A_wrapper_reads_and_writes_the_struct_instance_it_wraps()
    {
      var instance = net.Service.DeviceLibrary.getType("NsTestDevice.Sample").instantiate();
      var sample = new Sample(instance);

      sample.Level = 300;
      sample.Mode = 2;
      // GetInstance returns the very instance that was passed in, as Assert.Same requires.
      Assert.Same(instance, sample.GetInstance());
      Assert.Equal(300, ((IntegerInstance)instance.getItem("level")).IntegerValue);

      // The clone carries Level 300 set so far, and setting its mode to 5 leaves the original
      // wrapper at Mode 2.
      var copy = new Sample(instance.clone());
      ((IntegerInstance)copy.GetInstance().getItem("mode")).IntegerValue = 5;
      Assert.Equal(5, copy.Mode);
      Assert.Equal(300, copy.Level);
      Assert.Equal(2, sample.Mode);
    }
  }
}
