using System;
using System.Collections.Generic;

namespace ElbeBex.AttrEditor
{
	/// <summary>
	/// Элемент, открытый на панели редактирования
	/// </summary>
	public class EditedMethods
	{
		/// <summary>
		/// Position among the open items at save time; restore replays items in ascending Order.
		/// </summary>
		public int Order { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Name alone is not unique, since a property and a method may share it, so restore matches
		/// Name and Type together.
		/// </summary>
		public ElementType Type { get; set; }
	}


	/// <summary>
	/// Настройки хранящие состояние редактора атрибутов до закрытия приложения
	/// </summary>
	public class AttrEditorElementSettings
	{
		/// <summary>
		/// Избранные методы
		/// </summary>
		public HashSet<string> FavMethods { get; set; }

		/// <summary>
		/// Избранные свойства
		/// </summary>
		public HashSet<string> FavProps { get; set; }

		/// <summary>
		/// Закрепленные методы
		/// </summary>
		public List<EditedMethods> EditedLastTime { get; set; }
	}

	/// <summary>
	/// Все настройки пользователя относящиеся к редактору атрибутов
	/// </summary>
	public class AttrEditorSettings : Dictionary<int, AttrEditorElementSettings>
	{
	}
}
