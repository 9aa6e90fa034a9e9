/*
 * Converts search conditions and search options from the plugin host view models into the service
 * models. The public Convert tests the host condition against each known condition type in turn
 * and builds the matching service condition. It translates the condition's operator, its tag and,
 * for file sizes, its unit through private overloads. Those overloads map enum members by name one
 * to one and throw for any value they do not list. The two public enum overloads do the same for
 * the searched object type and the search type.
 */
using System;
using BrasaRio.Pipeline.HostViews.Models;
using model = BrasaRio.Pipeline.HostViews.Models.Search;
using service = BrasaRio.Services.Models;
using services = BrasaRio.Services.Models.Search;

namespace BrasaRio.Client.Plugins
{
  public static class SearchConditionsHelper
  {
    /// <summary>
    /// Returns a new service object on every call and only reads the host object. With a null
    /// argument every type test fails, so the call reaches the exception with an empty type name.
    /// </summary>
    public static BrasaRio.Services.Abstracts.ISearchCondition Convert(model.ISearchCondition hostCondition)
    {
      // A content condition carries an operator, property name, tag and value. Most of the other
      // typed conditions copy the same four members.
      if (hostCondition is model.ContentSearchCondition contentCondition)
      {
        return new services.ContentSearchCondition
               {
                   Operator = Convert(contentCondition.Operator),
                   PropertyName = contentCondition.PropertyName,
                   Tag = Convert(contentCondition.Tag),
                   Value = contentCondition.Value
               };
      }

      if (hostCondition is model.DateSearchCondition dateCondition)
      {
        return new services.DateSearchCondition()
               {
                   Operator = Convert(dateCondition.Operator),
                   PropertyName = dateCondition.PropertyName,
                   Tag = Convert(dateCondition.Tag),
                   Value = dateCondition.Value
               };
      }

      if (hostCondition is model.DecimalSearchCondition decimalCondition)
      {
        return new services.DecimalSearchCondition()
               {
                   Operator = Convert(decimalCondition.Operator),
                   PropertyName = decimalCondition.PropertyName,
                   Tag = Convert(decimalCondition.Tag),
                   Value = decimalCondition.Value
               };
      }

      // File size is the only condition that also converts a unit. For example, a host
      // GreaterOrEquals 10 MB becomes a service condition with GreaterOrEquals, Value 10 and Unit
      // MB. The number is copied unchanged and is not scaled to bytes.
      if (hostCondition is model.FileSizeSearchCondition fileSizeCondition)
      {
        return new services.FileSizeSearchCondition()
               {
                   Operator = Convert(fileSizeCondition.Operator),
                   PropertyName = fileSizeCondition.PropertyName,
                   Tag = Convert(fileSizeCondition.Tag),
                   Value = fileSizeCondition.Value,
                   Unit = Convert(fileSizeCondition.Unit)
               };
      }

      if (hostCondition is model.IntegerSearchCondition integerCondition)
      {
        return new services.IntegerSearchCondition()
               {
                   Operator = Convert(integerCondition.Operator),
                   PropertyName = integerCondition.PropertyName,
                   Tag = Convert(integerCondition.Tag),
                   Value = integerCondition.Value
               };
      }

      // Picklist conditions have no operator, so only the property name, tag and value are copied.
      if (hostCondition is model.PicklistSearchCondition picklistCondition)
      {
        return new services.PicklistSearchCondition()
               {
                   PropertyName = picklistCondition.PropertyName,
                   Tag = Convert(picklistCondition.Tag),
                   Value = picklistCondition.Value
               };
      }

      // A quick search carries only its text; no property name or tag is set.
      if (hostCondition is model.QuickSearchCondition quickCondition)
      {
        return new services.QuickSearchCondition()
               {
                   Text = quickCondition.Text
               };
      }

      if (hostCondition is model.StringSearchCondition stringCondition)
      {
        return new services.StringSearchCondition()
               {
                   Operator = Convert(stringCondition.Operator),
                   PropertyName = stringCondition.PropertyName,
                   Tag = Convert(stringCondition.Tag),
                   Value = stringCondition.Value
               };
      }

      // User conditions, like picklists, copy no operator.
      if (hostCondition is model.UserSearchCondition userCondition)
      {
        return new services.UserSearchCondition()
               {
                   PropertyName = userCondition.PropertyName,
                   Tag = Convert(userCondition.Tag),
                   Value = userCondition.Value
               };
      }

      // Reached for null or for any condition type not tested above. A new host condition type
      // needs its own branch here, or converting it fails at run time.
      throw new NotSupportedException($"Condition type {hostCondition?.GetType()} not supported");
    }

    /// <summary>
    /// A null host tag maps to a null descriptor instead of throwing, so conditions without a tag
    /// still convert. Only Name and Namespace are copied.
    /// </summary>
    private static BrasaRio.Services.Models.Administration.Tags.TagDescriptor Convert(Tag hostTag)
    {
      if (hostTag != null)
      {
        return new BrasaRio.Services.Models.Administration.Tags.TagDescriptor
               {
                   Name = hostTag.Name,
                   Namespace = hostTag.Namespace
               };
      }

      return null;
    }

    /// <summary>
    /// Maps each member to the service member of the same name; for example, host AnyWord becomes
    /// service AnyWord. The default branch throws ArgumentOutOfRangeException, so a member added to
    /// the host enum without a case here fails when it is converted.
    /// </summary>
    private static services.ContentSearchOperator Convert(model.ContentSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.ContentSearchOperator.AnyWord:
          return services.ContentSearchOperator.AnyWord;
        case model.ContentSearchOperator.AllWords:
          return services.ContentSearchOperator.AllWords;
        case model.ContentSearchOperator.Phrase:
          return services.ContentSearchOperator.Phrase;
        case model.ContentSearchOperator.Advanced:
          return services.ContentSearchOperator.Advanced;
        case model.ContentSearchOperator.QuickSearch:
          return services.ContentSearchOperator.QuickSearch;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    /// <summary>
    /// Relative periods such as ThisWeek or LastMonth pass through as operators; no dates are
    /// worked out here.
    /// </summary>
    private static services.DateSearchOperator Convert(model.DateSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.DateSearchOperator.Exactly:
          return services.DateSearchOperator.Exactly;
        case model.DateSearchOperator.Before:
          return services.DateSearchOperator.Before;
        case model.DateSearchOperator.After:
          return services.DateSearchOperator.After;
        case model.DateSearchOperator.ThisWeek:
          return services.DateSearchOperator.ThisWeek;
        case model.DateSearchOperator.LastWeek:
          return services.DateSearchOperator.LastWeek;
        case model.DateSearchOperator.ThisMonth:
          return services.DateSearchOperator.ThisMonth;
        case model.DateSearchOperator.LastMonth:
          return services.DateSearchOperator.LastMonth;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    /// <summary>
    /// Only two file size comparisons are mapped: GreaterOrEquals and Less.
    /// </summary>
    private static services.FileSizeSearchOperator Convert(model.FileSizeSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.FileSizeSearchOperator.GreaterOrEquals:
          return services.FileSizeSearchOperator.GreaterOrEquals;
        case model.FileSizeSearchOperator.Less:
          return services.FileSizeSearchOperator.Less;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    /// <summary>
    /// Converts a file size unit. Any value outside Bytes, KB, MB and GB throws.
    /// </summary>
    private static service.Search.FileSizeUnit Convert(model.FileSizeUnit hostUnit)
    {
      switch (hostUnit)
      {
        case model.FileSizeUnit.Bytes:
          return service.Search.FileSizeUnit.Bytes;
        case model.FileSizeUnit.KB:
          return service.Search.FileSizeUnit.KB;
        case model.FileSizeUnit.MB:
          return service.Search.FileSizeUnit.MB;
        case model.FileSizeUnit.GB:
          return service.Search.FileSizeUnit.GB;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostUnit), hostUnit, null);
      }
    }

    /// <summary>
    /// Three integer comparisons are mapped. Equals here is an enum member, not the object method.
    /// </summary>
    private static services.IntegerSearchOperator Convert(model.IntegerSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.IntegerSearchOperator.Equals:
          return services.IntegerSearchOperator.Equals;
        case model.IntegerSearchOperator.GreaterOrEquals:
          return services.IntegerSearchOperator.GreaterOrEquals;
        case model.IntegerSearchOperator.LessOrEquals:
          return services.IntegerSearchOperator.LessOrEquals;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    /// <summary>
    /// Public, unlike the operator overloads. It maps Both, Files and Folders and throws for any
    /// other value.
    /// </summary>
    public static service.Search.SearchedObjectType Convert(model.SearchedObjectType hostType)
    {
      switch (hostType)
      {
        case model.SearchedObjectType.Both:
          return service.Search.SearchedObjectType.Both;
        case model.SearchedObjectType.Files:
          return service.Search.SearchedObjectType.Files;
        case model.SearchedObjectType.Folders:
          return service.Search.SearchedObjectType.Folders;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostType), hostType, null);
      }
    }

    /// <summary>
    /// Maps All and Any; any other value throws.
    /// </summary>
    public static service.Search.SearchType Convert(model.SearchType hostType)
    {
      switch (hostType)
      {
        case model.SearchType.All:
          return service.Search.SearchType.All;
        case model.SearchType.Any:
          return service.Search.SearchType.Any;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostType), hostType, null);
      }
    }

    /// <summary>
    /// Maps Contains, Begins, Ends and Is by name; any other value throws.
    /// </summary>
    private static services.StringSearchOperator Convert(model.StringSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.StringSearchOperator.Contains:
          return services.StringSearchOperator.Contains;
        case model.StringSearchOperator.Begins:
          return services.StringSearchOperator.Begins;
        case model.StringSearchOperator.Ends:
          return services.StringSearchOperator.Ends;
        case model.StringSearchOperator.Is:
          return services.StringSearchOperator.Is;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }
  }
}
