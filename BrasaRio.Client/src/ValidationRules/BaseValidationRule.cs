/*
 * Base for rules that may receive a BindingExpression instead of a value; the bound property is
 * read by reflection from the binding's data item.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace BrasaRio.Client.ValidationRules
{
    public abstract class BaseValidationRule : ValidationRule
    {
        protected object GetBoundValue(object value)
        {
            if (value is BindingExpression bindingExpression)
            {
                var dataItem = bindingExpression.DataItem;
                var propertyName = bindingExpression.ParentBinding.Path.Path;
                // The path is looked up as a single property name, so a nested path such as "A.B"
                // or a null data item yields null.
                return dataItem?.GetType().GetProperty(propertyName)?.GetValue(dataItem, null);
            }

            return value;
        }
    }
}
