/*
 * Declares the RCU commands Off, On1 and On2, and a completion callback that gets the client and a
 * result code.
 */
namespace Tormeno.Net.Driver.RCU
{    
    public enum eCommand { Off, On1, On2 }

    public delegate void RCUCompliter(iRCUClient sender, eCompleteResultCode ok);
}
