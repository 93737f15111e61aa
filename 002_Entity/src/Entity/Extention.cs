/*
 * Builds an entity's Id by reflection. Every public property carrying DataIdAttribute, including
 * inherited ones, is read in ordinal name order, and the values are joined with '|'. Only
 * primitive, decimal and string values are accepted; a null or any other type is logged and thrown
 * as NotSupportedException.
 */
#region Usings

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Properties;

using System;
using System.Linq;
using System.Reflection;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Extentions for data entities.
    /// </summary>
    public static class Extention
    {
        const char IdDelimiter = '|';

        /// <summary>
        /// Gets identifier of the data entity.
        /// </summary>
        /// <param name="dataEntity">Data entity.</param>
        /// <exception cref="IdNotFoundException">Exception is thrown if the identifier is not found in the data entity. <seealso cref="IdNotFoundException"/></exception>
        /// <returns></returns>
        public static string GetId(this IDataEntity dataEntity)
        {
            var dataIdList = dataEntity.GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(DataIdAttribute), true).Length > 0).ToList();
            if (dataIdList.Count == 0)
            {
                throw new IdNotFoundException(String.Format(Resources.IdNotFoundException, dataEntity));
            }
            // Sorting by name makes the result independent of reflection's property order; e.g.
            // B=2 and A=1 give "1|2".
            dataIdList.Sort((p1, p2) => String.Compare(p1.Name, p2.Name, StringComparison.Ordinal));
            var index = 0;
            var joinedIdentifier = "";
            do
            {
                var identifierValue = dataIdList[index].GetValue(dataEntity, null);
                if (identifierValue == null || !__Supported(identifierValue))
                {
                    var exception = new NotSupportedException();
                    DeploymentLog.Write(exception);
                    throw exception;
                }
                // Each value is prefixed with the delimiter, so the string starts with '|'.
                joinedIdentifier = String.Concat(joinedIdentifier, IdDelimiter, identifierValue);
                index++;
            } while (index < dataIdList.Count);

            // Trim drops that leading '|' and any '|' at either end coming from the values, such
            // as an empty last string.
            return joinedIdentifier.Trim(IdDelimiter);
        }

        static bool __Supported(object identifierValue)
        {
            var type = identifierValue.GetType();
            return (type.IsPrimitive || type == typeof(decimal) || type == typeof(string));
        }
    }
}
