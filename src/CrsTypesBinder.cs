using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace ChannelManagement
{
    /// <summary>
    /// Lets a BinaryFormatter build only the types that the CRS service sends: the service's own types and the
    /// numbers, texts, dates, lists, arrays and bitmaps that they hold. A payload with any other type is refused.
    /// </summary>
    public sealed class CrsTypesBinder : SerializationBinder
    {
        #region Functions
        public override Type BindToType(string pAssemblyName, string pTypeName)
        {
            // Type.GetType gives null rather than throwing when the name cannot be resolved, so an
            // unknown type is refused the same way as a disallowed one.
            Type lType = Type.GetType(pTypeName + ", " + pAssemblyName);
            if (lType == null || !isAllowed(lType))
            {
                throw new SerializationException("The CRS service sent a type that is not read: " + pTypeName);
            }
            return lType;
        }

        private static bool isAllowed(Type pType)
        {
            if (pType.IsArray)
            {
                return isAllowed(pType.GetElementType());
            }
            // Generic arguments are checked before the type itself, so List<SdlVenue> passes, but
            // a list of any refused type fails even though List<> is allowed.
            if (pType.IsGenericType && !pType.GetGenericArguments().All(isAllowed))
            {
                return false;
            }
            if (pType.Assembly == typeof(SPMS2CRS.SdlVenue).Assembly || pType == typeof(Bitmap) || pType == typeof(ArrayList))
            {
                return true;
            }
            return pType.Assembly == typeof(object).Assembly
                && (pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || pType == typeof(decimal) || pType == typeof(DateTime) || pType == typeof(TimeSpan) || pType == typeof(Guid)
                    || pType.Namespace == "System.Collections.Generic" || (pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(Nullable<>)));
        }
        #endregion
    }
}
