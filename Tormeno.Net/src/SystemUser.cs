namespace Tormeno.Net
{
    using UDDB;
    /// <summary>
    /// Класс-заглушка системного пользователя.
    /// </summary>
    public class SystemUser : iUser
    {
        private static SystemUser instance;

        public static SystemUser Instance
        {
            get
            {
                // Lazy creation is not locked; concurrent first access may create two instances.
                if (instance == null)
                {
                    instance = new SystemUser();
                }
                return instance;
            }
        }

        private SystemUser()
        {
            // The built-in level is fixed at construction and cannot be changed from outside.
            AccessLevel = new AccessLevel(AccessLevel.eLevel.Root);
        }

        /// <summary>
        /// Создает системного пользователя с правами lvl (fixed at construction).
        /// </summary>
        public SystemUser(AccessLevel lvl)
        {
            AccessLevel = lvl;
        }

        public AccessLevel AccessLevel { get; private set; }
    }
}
