/*
 * Describes one permission: a Name, a display name and description, and a Group.
 */
namespace ElbeBex.Core
{
    public class UserPermission
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }
    }
}
