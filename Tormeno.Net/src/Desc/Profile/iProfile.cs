/*
 * Profile with a settable ProfileManager and methods that clear it, add iDefine entries and signal
 * updateComplete.
 */
namespace Tormeno.Net.Desc.Profile
{
    public interface iProfile
    {
        ProfileManager Manager { get; set; }
        void clear();
        void addDefine(iDefine def);
        void updateComplete();
    }
}
