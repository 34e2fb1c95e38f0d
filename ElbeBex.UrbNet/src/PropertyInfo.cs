/*
 * Holds a read-only snapshot of a property description. The constructor copies the name, title,
 * text, value type and constant flag, and the private setters keep them fixed afterwards.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class PropertyInfo
    {
        public PropertyInfo(iProperty propDesc)
        {
            Name = propDesc.Name;
            Title = propDesc.Title;
            Description = propDesc.Text;
            ValueType = propDesc.Type;
            IsConst = propDesc.Const;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public iType ValueType { get; private set; }

        public bool IsConst { get; private set; }
    }
}
