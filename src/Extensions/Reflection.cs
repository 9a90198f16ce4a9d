/*
 * Copies property values from one object onto another object of any type, pairing the properties
 * by name.
 */
using System.Linq;
using System.Reflection;

namespace Extensions
{
    public static class Reflection
    {
        /// <summary>
        /// Each public instance property of source is paired with the public property of the same
        /// name on destination. The pair is copied only when the source is readable, the target
        /// setter exists and is neither private nor static, and the target type accepts the source
        /// type. For example, an object-typed target takes a string source, but a string target
        /// skips an object source.
        /// </summary>
        public static void CopyProperties(this object source, object destination)
        {
            // If any this null throw an exception
            if (source == null || destination == null)
                throw new System.Exception("Source or/and Destination Objects are null");
            // Getting the Types of the objects
            var typeDest = destination.GetType();

            // Collect all the valid properties to map
            var results = from srcProp in source.GetType().GetProperties()
                            let targetProperty = typeDest.GetProperty(srcProp.Name)
                        where srcProp.CanRead
                            && targetProperty != null
                            && targetProperty.GetSetMethod(true) != null
                            && !targetProperty.GetSetMethod(true).IsPrivate
                            && (targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) == 0
                            && targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)
                        select new { sourceProperty = srcProp, targetProperty = targetProperty };
            // Map the properties
            foreach (var props in results)
            {
                // A failing getter or setter is swallowed so the remaining pairs still copy. One
                // example is an indexer read with no index.
                try
                {
                    props.targetProperty.SetValue(destination, props.sourceProperty.GetValue(source, null), null);
                }
                catch { }  // Dont care about errors.
            }
        }
    }
}
