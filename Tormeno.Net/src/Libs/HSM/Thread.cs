/*
 * An iSyncObject exposing a get-only Context and an empty tick(dt).
 */
namespace Tormeno.Net.Libs.HSM
{
    public class Thread : iSyncObject
    {
        public iContext Context { get; }
        public void tick(int dt)
        {
        }
    }
}
