using ElbeBex.Core.Common;

namespace ElbeBex.Core
{
	/// <summary>
	/// Разрешение доступа на определенную функциональность
	/// </summary>
	public class AccessPermission
	{
		/// <summary>
		/// Идентификатор разрешения
		/// </summary>
		public string ID { get; private set; }

		/// <summary>
		/// Группа, к которой принадлежит разрешение
		/// </summary>
		public string Group { get; private set; }

		/// <summary>
		/// Краткое название разрешения
		/// </summary>
		public string Title { get; private set; }

		/// <summary>
		/// Описание разрешения
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="id">Идентификатор разрешения</param>
		/// <param name="group">Группа, к которой принадлежит разрешение</param>
		/// <param name="title">Краткое название разрешения</param>
		/// <param name="description">Описание разрешения</param>
		public AccessPermission(string id, string group, string title, string description)
		{
			// Values are stored as given, with no null or format checks. The private setters mean
			// an instance does not change after construction.
			this.ID = id;
			this.Group = group;
			this.Title = title;
			this.Description = description;
		}
	}

	/// <summary>
	/// Аккаунт (имя) пользователя
	/// </summary>
	public class UserAccount
	{
		/// <summary>
		/// Группа, к которой принадлежит пользователь
		/// </summary>
		public string GroupTitle { get; private set; }

		/// <summary>
		/// Логин пользователя
		/// </summary>
		public string Login { get; private set; }

		/// <summary>
		/// Отображаемое имя пользователя
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Информация о пользователе
		/// </summary>
		public string Info { get; private set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="login">Логин пользователя</param>
		/// <param name="name">Отображаемое имя пользователя</param>
		/// <param name="info">Информация о пользователе</param>
		/// <param name="groupTitle"> Группа, к которой принадлежит пользователь</param>
		public UserAccount(string login, string name, string info, string groupTitle)
		{
			// Arguments are stored unchecked. groupTitle is the last parameter though it is the
			// first property, so callers that pass arguments by position must follow the
			// constructor order.
			Login = login;
			Name = name;
			Info = info;
			GroupTitle = groupTitle;
		}
	}
}
