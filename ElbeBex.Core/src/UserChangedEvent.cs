/*
 * Immutable message carrying the previous and the new user when the current user changes; both
 * values are set only by the constructor.
 */
namespace ElbeBex.Core
{
    public class UserChangedEvent
    {
        public UserChangedEvent(UserInfo oldUser, UserInfo newUser)
        {
            OldUser = oldUser;
            NewUser = newUser;
        }

        public UserInfo OldUser { get; }

        public UserInfo NewUser { get; }
    }
}
