/*
 * Factory that makes Sender and Listener objects.
 */
namespace Tormeno.Net.Driver.Flow
{
    public interface iFlowService
    {        
        Sender makeFlow();
        Listener makeListener();
    }

}
