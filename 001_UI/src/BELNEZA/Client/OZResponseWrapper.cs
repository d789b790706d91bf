/*
 * Generic subtype of ResponseWrapper<T> that adds no members.
 */
namespace BELNEZA.Client
{	    
    public class OZResponseWrapper<T> : ResponseWrapper<T>
    {
    }
}
