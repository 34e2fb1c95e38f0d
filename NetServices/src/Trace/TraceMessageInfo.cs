using System;

namespace Net.Services.Trace
{
  /// <summary>
  /// One user-action record as heard on the net: who (User) did what (Text) from which device
  /// (Subject, sent from Address) to which device (Object at ObjectVirtualPath).
  /// </summary>
  public class TraceMessageInfo
  {
    public DateTime Created { get; set; }
    public string User { get; set; }
    public string Subject { get; set; }
    public string Object { get; set; }
    public string ObjectVirtualPath { get; set; }
    public string Address { get; set; }
    public string Text { get; set; }

    public override string ToString()
    {
      return string.Format("{0:G} {1}: {2}=>{3} {4}", Created, User, Subject, Object, Text);
    }
  }
}
