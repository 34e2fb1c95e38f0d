using Tormeno.UDDB;

namespace Tormeno.Net.Driver {
    /// <summary>
    /// Системный пользователь с заданным 
    /// уровнем доступа.
    /// </summary>
    class SystemUser : iUser {

        /// <summary>
        /// Создает системного пользователя с правами lvl.
        /// </summary>
        /// <param name="lvl">Уровень доступа</param>
        public SystemUser(AccessLevel lvl) {
            // The level is fixed at construction; there is no public way to change it.
            Level = lvl;
        }

        /// <summary>
        /// Уровень доступа.
        /// </summary>
        private AccessLevel Level { get; set; }

        /// <summary>
        /// Уровень доступа к функциям 
        /// диспетчера.
        /// </summary>
        public AccessLevel AccessLevel {
            get { return Level; }
        }
    }
}
