/*
 * Holds a read-only snapshot of a method description. The constructor copies the name, title,
 * text, return type and argument list once, and the private setters keep them fixed afterwards.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class MethodInfo
    {
        public MethodInfo(iMethod mthdDesc)
        {
            Name = mthdDesc.Name;
            Title = mthdDesc.Title;
            Description = mthdDesc.Text;
            ReturnType = mthdDesc.RetType;
            ArgsType = mthdDesc.Args;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public ArgumentList ArgsType { get; private set; }

        public iType ReturnType { get; private set; }
    }
}
