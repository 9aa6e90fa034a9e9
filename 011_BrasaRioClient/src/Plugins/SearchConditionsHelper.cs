using System;
using BrasaRio.Pipeline.HostViews.Models;
using model = BrasaRio.Pipeline.HostViews.Models.Search;
using service = BrasaRio.Services.Models;
using services = BrasaRio.Services.Models.Search;

namespace BrasaRio.Client.Plugins
{
  /// <summary>
  /// Maps plug-in host search models onto the matching service search models, one condition type at
  /// a time, with enum values converted member by member.
  /// </summary>
  public static class SearchConditionsHelper
  {
    /// <summary>
    /// Each host type is tested in turn and the first match wins, so a host type that derives from
    /// another must be tested before its base.
    /// </summary>
    public static BrasaRio.Services.Abstracts.ISearchCondition Convert(model.ISearchCondition hostCondition)
    {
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

      // File size conditions also carry a unit, which is converted with the value so that the
      // number keeps its meaning on the service side.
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

      // Picklist and user conditions have no operator, so only the property name, tag and value
      // are copied.
      if (hostCondition is model.PicklistSearchCondition picklistCondition)
      {
        return new services.PicklistSearchCondition()
               {
                   PropertyName = picklistCondition.PropertyName,
                   Tag = Convert(picklistCondition.Tag),
                   Value = picklistCondition.Value
               };
      }

      // A quick search holds only free text, with no property, tag or operator.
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

      if (hostCondition is model.UserSearchCondition userCondition)
      {
        return new services.UserSearchCondition()
               {
                   PropertyName = userCondition.PropertyName,
                   Tag = Convert(userCondition.Tag),
                   Value = userCondition.Value
               };
      }

      // Reached both for unknown types and for null; the null-conditional keeps the message itself
      // from throwing, so a null input still ends in NotSupportedException.
      throw new NotSupportedException($"Condition type {hostCondition?.GetType()} not supported");
    }

    /// <summary>
    /// A missing tag stays null on the service side rather than becoming an empty descriptor.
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
    /// Each operator switch lists every host member it knows. A member added on the host side
    /// without a case here throws ArgumentOutOfRangeException at run time rather than failing to
    /// compile.
    /// </summary>
    private static services.ContentSearchOperator Convert(model.ContentSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.ContentSearchOperator.Contains:
          return services.ContentSearchOperator.Contains;
        case model.ContentSearchOperator.NotContains:
          return services.ContentSearchOperator.NotContains;
        case model.ContentSearchOperator.Equal:
          return services.ContentSearchOperator.Equal;
        case model.ContentSearchOperator.NotEqual:
          return services.ContentSearchOperator.NotEqual;
        case model.ContentSearchOperator.Wildcard:
          return services.ContentSearchOperator.Wildcard;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    private static services.DateSearchOperator Convert(model.DateSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.DateSearchOperator.Before:
          return services.DateSearchOperator.Before;
        case model.DateSearchOperator.After:
          return services.DateSearchOperator.After;
        case model.DateSearchOperator.On:
          return services.DateSearchOperator.On;
        case model.DateSearchOperator.Clear:
          return services.DateSearchOperator.Clear;
        case model.DateSearchOperator.WeekBeginning:
          return services.DateSearchOperator.WeekBeginning;
        case model.DateSearchOperator.MonthBeginning:
          return services.DateSearchOperator.MonthBeginning;
        case model.DateSearchOperator.YearBeginning:
          return services.DateSearchOperator.YearBeginning;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    private static services.FileSizeSearchOperator Convert(model.FileSizeSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.FileSizeSearchOperator.LessThan:
          return services.FileSizeSearchOperator.LessThan;
        // MoreThen is the member name on both sides and is used as it stands.
        case model.FileSizeSearchOperator.MoreThen:
          return services.FileSizeSearchOperator.MoreThen;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    /// <summary>
    /// Converts a file size unit. Any value outside KB, MB, GB and TB throws.
    /// </summary>
    private static service.Search.FileSizeUnit Convert(model.FileSizeUnit hostOperator)
    {
      switch (hostOperator)
      {
        case model.FileSizeUnit.KB:
          return service.Search.FileSizeUnit.KB;
        case model.FileSizeUnit.MB:
          return service.Search.FileSizeUnit.MB;
        case model.FileSizeUnit.GB:
          return service.Search.FileSizeUnit.GB;
        case model.FileSizeUnit.TB:
          return service.Search.FileSizeUnit.TB;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    private static services.IntegerSearchOperator Convert(model.IntegerSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.IntegerSearchOperator.LessThan:
          return services.IntegerSearchOperator.LessThan;
        case model.IntegerSearchOperator.MoreThen:
          return services.IntegerSearchOperator.MoreThen;
        case model.IntegerSearchOperator.Equal:
          return services.IntegerSearchOperator.Equal;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }

    /// <summary>
    /// Public because it converts the object type of the whole search, not the type of a single
    /// condition.
    /// </summary>
    public static service.Search.SearchedObjectType Convert(model.SearchedObjectType hostType)
    {
      switch (hostType)
      {
        case model.SearchedObjectType.Document:
          return service.Search.SearchedObjectType.Document;
        case model.SearchedObjectType.Folder:
          return service.Search.SearchedObjectType.Folder;
        case model.SearchedObjectType.Email:
          return service.Search.SearchedObjectType.Email;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostType), hostType, null);
      }
    }

    /// <summary>
    /// Public for the same reason: the search type applies to the whole search, not to one
    /// condition.
    /// </summary>
    public static service.Search.SearchType Convert(model.SearchType hostType)
    {
      switch (hostType)
      {
        case model.SearchType.Advance:
          return service.Search.SearchType.Advance;
        case model.SearchType.Quick:
          return service.Search.SearchType.Quick;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostType), hostType, null);
      }
    }

    private static services.StringSearchOperator Convert(model.StringSearchOperator hostOperator)
    {
      switch (hostOperator)
      {
        case model.StringSearchOperator.Contains:
          return services.StringSearchOperator.Contains;
        case model.StringSearchOperator.Starts:
          return services.StringSearchOperator.Starts;
        case model.StringSearchOperator.Ends:
          return services.StringSearchOperator.Ends;
        case model.StringSearchOperator.Equal:
          return services.StringSearchOperator.Equal;
        default:
          throw new ArgumentOutOfRangeException(nameof(hostOperator), hostOperator, null);
      }
    }
  }
}
