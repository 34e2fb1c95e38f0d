/*
 * Exports through MEF a user permission whose Name is the ID string that SamplerToolLink passes to
 * the auth service when it checks access.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Sampler
{
    [Export(typeof(UserPermission))]
    public class SamplerPermission : UserPermission
    {
        public const string ID = "SamplerPermission";

        public SamplerPermission()
        {
            Name = ID;
            DisplayName = "Графический анализ данных";
        }
    }
}
