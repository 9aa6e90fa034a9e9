/*
 * Supplies the choices for a search condition's operator picker. It picks an enum from the tag's
 * descriptor Id, then its type and parameter, and pairs each member with GetDisplayName. Each
 * branch returns a deferred LINQ sequence of anonymous objects, so XAML binds to Operator and Name
 * by property name. The raw array returned at the end has no Name property, so a template built
 * for the pairs shows nothing for those items.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Search;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Converters
{
    /// <summary>
    /// Returns operator choices as Operator/Name pairs for the tag's type. The content-search
    /// descriptor Id takes precedence over the type.
    /// </summary>
    public class SearchOperatorsConverter : IValueConverter
    {
        /// <summary>
        /// Null and non-tag values skip the branches below and reach the raw array at the end.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ITag tag)
            {
                // The comparison is ordinal and case-sensitive, so an Id differing only in letter
                // case takes the type switch instead.
                if (tag.Descriptor.Id == "BRASARIO:content-search")
                {
                    return Enum.GetValues(typeof(ContentSearchOperator)).Cast<ContentSearchOperator>().Select(operators =>
                      new
                      {
                          Operator = operators,
                          Name = operators.GetDisplayName()
                      });
                }
                switch (tag.TypeDefinition.Type)
                {
                    case TagType.UserName:
                        // Breaks out of the switch, so user tags get the raw StringSearchOperator
                        // array at the end, not named pairs.
                        break;
                    case TagType.String:
                        return Enum.GetValues(typeof(StringSearchOperator)).Cast<StringSearchOperator>().Select(operators =>
                          new
                          {
                              Operator = operators,
                              Name = operators.GetDisplayName()
                          });
                    case TagType.Date:
                        return Enum.GetValues(typeof(DateSearchOperator)).Cast<DateSearchOperator>().Select(operators =>
                          new
                          {
                              Operator = operators,
                              Name = operators.GetDisplayName()
                          });
                    // Decimal tags share the integer operator set.
                    case TagType.Integer:
                    case TagType.Decimal:
                        return Enum.GetValues(typeof(IntegerSearchOperator)).Cast<IntegerSearchOperator>().Select(operators =>
                          new
                          {
                              Operator = operators,
                              Name = operators.GetDisplayName()
                          });
                    case TagType.FileSize:
                        // With parameter "units" a file size tag gets unit choices instead of
                        // operators.
                        if ((parameter != null ? parameter.ToString() : null) == "units")
                        {
                            // Unit members sit under the Operator property, so the unit picker can
                            // reuse the same item shape as the operator pickers.
                            return Enum.GetValues(typeof(FileSizeUnit)).Cast<FileSizeUnit>().Select(operators =>
                              new
                              {
                                  Operator = operators,
                                  Name = operators.GetDisplayName()
                              });
                        }
                        return Enum.GetValues(typeof(FileSizeSearchOperator)).Cast<FileSizeSearchOperator>().Select(operators =>
                          new
                          {
                              Operator = operators,
                              Name = operators.GetDisplayName()
                          });
                    // Any other TagType gets the same named string operators as String.
                    default:
                        return Enum.GetValues(typeof(StringSearchOperator)).Cast<StringSearchOperator>().Select(operators =>
                          new
                          {
                              Operator = operators,
                              Name = operators.GetDisplayName()
                          });
                }
            }

            // Non-tag values get the raw enum array without display names.
            return Enum.GetValues(typeof(StringSearchOperator));
        }

        /// <summary>
        /// Returning Binding.DoNothing leaves the source unchanged on a two-way binding instead of
        /// throwing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
