/*
 * Tells whether an editor element wraps a property or a method.
 */
namespace ElbeBex.AttrEditor
{
    public enum ElementType
        {
            Property,
            Method
        }
}
