/*
 * Provides a blob attribute factory that recognizes no text and always returns null.
 */
namespace Tormeno.UDDB
{
    public class CommonBlobAttributeFactory : Attribute.iBlobFactory
    {
        public Attribute tryCreateBlobAttribute( string first_token, string text, int src_line )
        {
            return null;
        }
    }
}
