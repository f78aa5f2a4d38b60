/*
 * Checks by reflection whether an object's runtime type has a public property or method with the
 * given name.
 */
using System.Reflection;

namespace PrineVio
{
    public class Introspection
    {
        public static bool PropertyAvailable(object Obj, string PropName)
        {
            return ( Obj.GetType().GetProperty(PropName) != null );
        }

        public static bool MethodAvailable(object Obj, string MetName)
        {
            try
            {
                return (Obj.GetType().GetMethod(MetName) != null);
            }
            catch (AmbiguousMatchException)
            {
                // Overloads that share the name make GetMethod throw, yet a method exists.
                return true;
            }
        }
    }
}
