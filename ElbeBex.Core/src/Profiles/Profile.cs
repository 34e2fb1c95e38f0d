using CommonKit.Configuration;

namespace ElbeBex.Core.Profiles
{
    /// <summary>
    /// Сведения о профиле
    /// </summary>
    public class ProfileInfo
    {
        /// <summary>
        /// Идентификатор профиля
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Тип профиля. Профили разного типа могут иметь одинаковм идентификаторы и называния.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Название профиля
        /// </summary>
        public string Title { get; set; }
    }


    /// <summary>
    /// Профиль
    /// </summary>
    public interface IProfile : IConfiguration
    {
        /// <summary>
        /// Сведения о профайле
        /// </summary>
        ProfileInfo Info {get;}
    }
}
