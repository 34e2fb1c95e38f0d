/*
 * Holds one selectable entry: a key name, a display title and description, an optional payload in
 * Tag, and an optional callback that receives the entry itself.
 */
using System;

namespace ElbeBex.View
{
    public class EnumItem
    {
        private readonly Action<EnumItem> _callback;

        public EnumItem(string name, string title, string description, object tag = null, Action<EnumItem> callback = null)
        {
            _callback = callback;
            Name = name;
            Title = title;
            Description = description;
            Tag = tag;
        }

        /// <summary>
        /// Does nothing when no callback was given.
        /// </summary>
        public void Callback()
        {
            _callback?.Invoke(this);
        }

        public string Title { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public object Tag { get; set; }
    }
}
