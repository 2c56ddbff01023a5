/*
 * Extends the Syncfusion grid's queryable collection view so that any column without a base
 * property-access expression still gets one, reading values through the item properties provider.
 */
using Syncfusion.Data;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Beltetro.Common
{
    public class QueryableViewExt : GridQueryableCollectionViewWrapper
    {
        #region Construction
        public QueryableViewExt(IEnumerable source, SfDataGrid grid) : base(source, grid)
        {
        }
        #endregion

        public override Expression<Func<string, object, object>> GetExpressionFunc(string propertyName, DataOperation operation = DataOperation.Default, DataReflectionMode reflectionMode = DataReflectionMode.Default)
        {
            var func = base.GetExpressionFunc(propertyName, operation, reflectionMode);

            // Only a null base result is replaced; a base expression passes through unchanged.
            if (func == null)
            {
                Func<string, object, object> func1 =
                    (propertyname, record) =>
                    {
                        ItemPropertiesProvider itemproperty = GetPropertyAccessProvider();
                        // This reads the method's captured propertyName, not the lambda's
                        // propertyname parameter, so the column is fixed when the expression is
                        // built.
                        return itemproperty.GetValue(record, propertyName);
                    };

                var propertynameparam = Expression.Parameter(typeof(string), "propertyname");

                var recordparam = Expression.Parameter(typeof(object), "record");

                // The delegate is embedded as a constant and invoked with both parameters, giving
                // callers an expression of the required shape.
                func = Expression.Lambda<Func<string, object, object>>(Expression.Invoke(Expression.Constant(func1), propertynameparam, recordparam), propertynameparam, recordparam);
            }
            return func;
        }
    }
}
