/*
 * Holds one in-progress call for a ServerMethod. open attaches the server session, and close
 * clears it along with the arguments and return value, so a pooled handle carries nothing into its
 * next use. The constructor closes the handle, so new handles start not alive.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.URB;

namespace Tormeno.Net.FrontEnd
{
  /// <summary>
  /// Вспомагательный класс, представляющий ручку вызова метода интерфейса сервера.
  /// </summary>
  public class ServerMethodHandle : iServerMethodHandle
  {
    public ServerMethodHandle(ServerMethod host)
    {
      Method = host;
      close();
    }

    public void open(iServerSession ses)
    {
      Alive = true;
      Session = ses;
    }

    public void close()
    {
      Alive = false;
      Session = null;
      Args = null;
      RetValue = null;
    }

    #region iServerMethodHandle

    public iServerMethod Method { get; private set; }

    public Tuple Args { get; set; }

    public Instance RetValue { get; set; }

    #endregion iServerMethodHandle

    #region iHandle

    public iServerSession Session { get; set; }

    public int Timer
    {
      get { return Session.Timer; }
      set { Session.Timer = value; }
    }

    public bool Alive { get; private set; }

    #endregion iHandle
  }
}
