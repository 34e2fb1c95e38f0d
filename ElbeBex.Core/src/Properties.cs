using System.Runtime.CompilerServices;

// ElbeBex.Caps reads RS.SecureCapsVisiblePermission_SecureCapsVisiblePermission_DisplayName.
[assembly: InternalsVisibleTo("ElbeBex.Caps")]
