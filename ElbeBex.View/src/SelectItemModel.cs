namespace ElbeBex.View
{
    /// <summary>
    /// Элемент диалога выбора.
    /// </summary>
    public class SelectItemModel
    {
        /// <summary>
        /// Создает экземпляр <see cref="SelectItemModel"/>.
        /// </summary>
        /// <param name="title">Заголовок.</param>
        /// <param name="description">Описание.</param>
        /// <param name="tag">Связанный с элементом объект.</param>
        public SelectItemModel(string title, string description, object tag)
        {
            Title = title;
            Description = description;
            Tag = tag;
        }

        /// <summary>
        /// Заголовок.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Описание.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Связанный с элементом объект.
        /// </summary>
        public object Tag { get; private set; }
    }
}
