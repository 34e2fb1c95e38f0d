/*
 * Holds one in-progress property read or write. open attaches the server session and marks the
 * handle alive, while close clears the session and the value. Timer forwards to the session, so it
 * works only while a session is attached.
 */
using Tormeno.Net.URB;
using Tormeno.Net.Desc;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Вспомагательный класс, представляющий ручку свойства для чтения или записи.
  /// </summary>
  public class ServerPropertyHandle : iServerPropertyHandle
  {
    public ServerPropertyHandle(ServerProperty h)
    {
      host = h;
    }

    public void open(iServerSession ses)
    {
      Session = ses;
      Alive = true;
    }

    public void close()
    {
      Alive = false;
      Session = null;
      Value = null;
    }

    #region iServerPropertyHandle

    private ServerProperty host;
    public iServerProperty Property { get { return host; } }

    public Instance Value { get; set; }

    #endregion iServerPropertyHandle

    #region iHandle

    public int Timer
    {
      get { return Session.Timer; }
      set { Session.Timer = value; }
    }

    public bool Alive { get; private set; }

    public iServerSession Session { get; set; }

    #endregion iHandle
  }
}
