/*
 * Translates saved search views between an XML document and a Models.View that holds columns, a
 * match-all-or-any flag and typed search conditions. LoadAndParseView reads the file through the
 * file system helper. It resolves column and property tag names against the full tag list from
 * TagHelper and maps each nested criteria pair to a condition class by its type attribute.
 * CreateViewXml builds the reverse document and passes the per-type body of each tag condition to
 * FillCriteriaElement. SearchHelper converts operators and file size units in both directions, so
 * the type strings and value formats written on one side must stay in step with the switch on the
 * other.
 */
namespace BrasaRio.Services.Concrete.Internal {

  using Abstracts.Tags;

  using Models.Search;

  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Xml.Linq;

  using Abstracts;

  using Tags;

  /// <summary>
  /// Keeps no state beyond the four helpers injected through the constructor, and every method
  /// works only through them and its arguments.
  /// </summary>
  public class ViewsParseHelper {

    #region Helpers

    private readonly IFileSystemHelper fileSystemHelper;

    private readonly XmlParseHelper xmlParseHelper;
    private readonly TagHelper tagHelper;
    private readonly SearchHelper searchHelper;

    #endregion

    public ViewsParseHelper(IFileSystemHelper fileSystemHelper, XmlParseHelper xmlParseHelper, TagHelper tagHelper, SearchHelper searchHelper) {
      this.fileSystemHelper = fileSystemHelper;

      this.xmlParseHelper = xmlParseHelper;
      this.tagHelper = tagHelper;
      this.searchHelper = searchHelper;
    }

    /// <summary>
    /// The whole document is loaded from the stream first, so the file is only held open, not read,
    /// across the await on the tag list. The server name of the local path becomes the view's
    /// DavPath.
    /// </summary>
    internal async Task<Models.View> LoadAndParseView(string viewLocalPath) {
      using (var viewFile = fileSystemHelper.LoadFile(viewLocalPath)) {
        var viewXml = XDocument.Load(viewFile);

        var view = new Models.View {
          Id = xmlParseHelper.GetElementValue(viewXml, "id"),
          Name = xmlParseHelper.GetElementValue(viewXml, "name"),
          Path = new WebDavClient.Models.DavPath(fileSystemHelper.ServerName(viewLocalPath)),
          SearchCriteria = new SearchCriteria {
            Columns = new List<ITagDescriptor>(),
            Conditions = new List<ISearchCondition>()
          }
        };

        var type = xmlParseHelper.GetElementValue(viewXml, "operator");
        // Only the exact text "and" means every condition must match; "or", any other value or a
        // missing operator gives SearchType.Any.
        view.SearchCriteria.Type = type == "and" ? SearchType.All : SearchType.Any;

        var columns = xmlParseHelper.GetElement(viewXml, "columns");

        // The tag list is fetched once and then searched by internal name for every column and
        // every condition below.
        var allTags = await tagHelper.AllTags();

        if (columns != null) {
          // Walks all descendants, not only direct children, and takes any element with a tag
          // attribute, as CreateViewXml writes one property element per column. When no tag has
          // that internal name, a null descriptor is still added, so the column keeps its
          // position.
          foreach (var column in columns.Descendants()) {
            var columnTag = column.Attribute("tag")?.Value;
            if (columnTag != null) {
              view.SearchCriteria.Columns.Add(allTags.FirstOrDefault(c => c.Descriptor.InternalName == columnTag)?.Descriptor);
            }
          }
        }

        // The outer container and the inner element share the local name criteria, so this query
        // yields both. In documents built by CreateViewXml only containers get a property child,
        // and the check below is what picks them out.
        var containerCriterias = viewXml.Descendants().Where(e => e.Name.LocalName == "criteria");
        foreach (var container in containerCriterias) {
          var property = xmlParseHelper.GetChildElementValue(container, "property");
          if (property != null) {
            // The descriptor stays null when the property names no known tag, but the condition is
            // still built with the raw property name.
            var descriptor = allTags.FirstOrDefault(c => c.Descriptor.InternalName == property)?.Descriptor;

            // The first nested criteria element below the container holds the type attribute, the
            // condition element and the value.
            var criteria = container.Descendants().FirstOrDefault(e => e.Name.LocalName == "criteria");
            if (criteria != null) {
              var value = xmlParseHelper.GetChildElementValue(criteria, "value");
              // The condition type text, such as "equals", is kept raw here and converted in each
              // case by the matching SearchHelper method.
              var condition = criteria.Descendants().FirstOrDefault(e => e.Name.LocalName == "condition")?.Attribute("type")?.Value;

              ISearchCondition searchCondition;
              // Case labels must match the type attributes written by FillCriteriaElement and
              // CreateViewXml. A missing or unrecognised type falls to the default string case.
              switch (criteria.Attribute("type")?.Value) {
              case "picklist":
                searchCondition = new PicklistSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = value
                };
                break;
              case "string":
                searchCondition = new StringSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = value,
                  Operator = searchHelper.ConvertStringSearchConditionBack(condition)
                };
                break;
              case "decimal":
                var decimalSearchCondition = new DecimalSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Operator = searchHelper.ConvertIntegerSearchConditionBack(condition)
                };
                if (value != null) {
                  // Parsed with the invariant culture, matching the form the value is written in.
                  decimalSearchCondition.Value = decimal.Parse(value, CultureInfo.InvariantCulture);
                }
                searchCondition = decimalSearchCondition;
                break;
              case "integer":
                var integerSearchCondition = new IntegerSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Operator = searchHelper.ConvertIntegerSearchConditionBack(condition)
                };
                // No culture is passed, so the current culture parses the text, unlike the decimal
                // case above.
                if (value != null) {
                  integerSearchCondition.Value = int.Parse(value);
                }
                searchCondition = integerSearchCondition;
                break;
              case "BRASARIO:/content-search":
                searchCondition = new ContentSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = value,
                  Operator = searchHelper.ConvertContentSearchConditionBack(condition)
                };
                break;
              case "Date":
                // Date values are eight digits, year then month then day, the same format
                // FillCriteriaElement writes. A null value makes ParseExact throw.
                searchCondition = new DateSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture),
                  Operator = searchHelper.ConvertDateSearchConditionBack(condition)
                };
                break;
              case "Username":
                searchCondition = new UserSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = value
                };
                break;
              // Only the text is kept; no tag descriptor or property name is set for quick search.
              case "BRASARIO:/quick-search":
                searchCondition = new QuickSearchCondition {
                  Text = value
                };
                break;
              case "filesize":
                // Units are read from their own element. Order inside the criteria does not matter
                // because each part is found by name.
                var units = criteria.Descendants().FirstOrDefault(e => e.Name.LocalName == "units")?.Value;
                // int.Parse throws when the value is missing or not a whole number.
                searchCondition = new FileSizeSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = int.Parse(value),
                  Unit = searchHelper.ConvertFileSizeUnitBack(units),
                  Operator = searchHelper.ConvertFileSizeSearchConditionBack(condition)
                };
                break;
              default:
                // The condition text is parsed directly as a StringSearchOperator name, not
                // through SearchHelper. When it is null or unknown, the operator falls back to the
                // enum's default value.
                searchCondition = new StringSearchCondition {
                  Tag = descriptor,
                  PropertyName = property,
                  Value = value,
                  Operator = Enum.TryParse(condition, out StringSearchOperator stringSearchOperator) ? stringSearchOperator : default(StringSearchOperator)
                };
                break;
              }
              view.SearchCriteria.Conditions.Add(searchCondition);
            }
          }
        }

        return view;
      }
    }

    /// <summary>
    /// Builds the document in this order: the root Search element in the BRASARIO: namespace, the
    /// global flag, id, sync time, name, columns, depth and operator, then one criteria container
    /// per condition. Nothing is saved here; the caller receives the XDocument.
    /// </summary>
    internal XDocument CreateViewXml(Models.View view) {
      var viewXml = new XDocument(new XDeclaration("1.0", "utf-8", "no"), new XElement("Search"));
      if (viewXml.Root != null) {
        XNamespace brasaRioNamespace = "BRASARIO:";

        // Give the root element  our namespace
        viewXml.Root.Name = brasaRioNamespace + viewXml.Root.Name.LocalName;

        // global?
        viewXml.Root.Add(new XAttribute("global", view.ViewType == Models.ViewType.Shared ? "0" : "1"));

        // Id, last synchronised time and name
        viewXml.Root.Add(new XElement(brasaRioNamespace + "id", view.Id.ToUpperInvariant()));
        // The int cast drops fractional seconds, so a time 90.7 seconds after the epoch is written
        // as 90.
        viewXml.Root.Add(new XElement(brasaRioNamespace + "synced", (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds)); // Convert to UNIX time
        viewXml.Root.Add(new XElement(brasaRioNamespace + "name", view.Name));

        // Columns
        var columns = new XElement(brasaRioNamespace + "columns");
        // Only each column's internal name is written, in the tag attribute that LoadAndParseView
        // looks up.
        foreach (var column in view.SearchCriteria.Columns) {
          XElement viewColumn = new XElement(brasaRioNamespace + "property");
          viewColumn.Add(new XAttribute("tag", column.InternalName));

          columns.Add(viewColumn);
        }

        viewXml.Root.Add(columns);

        // Nesting depth
        viewXml.Root.Add(new XElement(brasaRioNamespace + "depth", 0));

        // "and" or "or", the operator used in the filter
        viewXml.Root.Add(new XElement(brasaRioNamespace + "operator", view.SearchCriteria.Type == SearchType.All ? "and" : "or"));

        // Conditions are written in list order. A condition that is neither a TagSearchCondition
        // nor a QuickSearchCondition matches no case and is left out of the document.
        foreach (var condition in view.SearchCriteria.Conditions) {
          switch (condition) {
          // The outer criteria names the tag in a property child, and the inner criteria receives
          // its type, condition and value from FillCriteriaElement.
          case TagSearchCondition tagSearchCondition: {
              var containerCriteria = new XElement(brasaRioNamespace + "criteria");
              containerCriteria.Add(new XElement(brasaRioNamespace + "property", tagSearchCondition.Tag.InternalName));
              var criteria = new XElement(brasaRioNamespace + "criteria");
              FillCriteriaElement(criteria, condition);
              containerCriteria.Add(criteria);
              viewXml.Root.Add(containerCriteria);
            }
            break;
          // Quick search uses the same fixed string as both the property and the type, and
          // LoadAndParseView recognises it by the type attribute alone.
          case QuickSearchCondition quickSearchCondition: {
              var containerCriteria = new XElement(brasaRioNamespace + "criteria");
              containerCriteria.Add(new XElement(brasaRioNamespace + "property", "BRASARIO:/quick-search"));
              var criteria = new XElement(brasaRioNamespace + "criteria");
              criteria.Add(new XAttribute("type", "BRASARIO:/quick-search"));
              criteria.Add(new XElement(brasaRioNamespace + "value", quickSearchCondition.Text));
              containerCriteria.Add(criteria);
              viewXml.Root.Add(containerCriteria);
            }
            break;
          }
        }
      }

      return viewXml;
    }

    /// <summary>
    /// Each if below tests for one condition class and writes the type attribute, a condition
    /// element and a value element, which the matching case in LoadAndParseView reads back.
    /// </summary>
    private void FillCriteriaElement(XElement criteriaElement, ISearchCondition condition) {
      XNamespace brasaRioNamespace = "BRASARIO:";

      // Picklists always write equals, and the loader ignores the condition element for this type.
      if (condition is PicklistSearchCondition picklistSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "picklist"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        conditionElement.Add(new XAttribute("type", "equals"));
        criteriaElement.Add(conditionElement);

        criteriaElement.Add(new XElement(brasaRioNamespace + "value", picklistSearchCondition.Value));
      }

      if (condition is StringSearchCondition stringSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "string"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        conditionElement.Add(new XAttribute("type", searchHelper.ConvertStringSearchCondition(stringSearchCondition.Operator)));
        criteriaElement.Add(conditionElement);

        criteriaElement.Add(new XElement(brasaRioNamespace + "value", stringSearchCondition.Value));
      }

      if (condition is DateSearchCondition dateSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "Date"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        conditionElement.Add(new XAttribute("type", searchHelper.ConvertDateSearchCondition(dateSearchCondition.Operator)));
        criteriaElement.Add(conditionElement);

        // Uses the yyyyMMdd format that is parsed on load, with the invariant culture so the
        // digits do not depend on the current culture or calendar.
        criteriaElement.Add(new XElement(brasaRioNamespace + "value", dateSearchCondition.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
      }

      if (condition is ContentSearchCondition contentSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "BRASARIO:/content-search"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        conditionElement.Add(new XAttribute("type", searchHelper.ConvertContentSearchCondition(contentSearchCondition.Operator)));
        criteriaElement.Add(conditionElement);

        criteriaElement.Add(new XElement(brasaRioNamespace + "value", contentSearchCondition.Value));
      }

      if (condition is IntegerSearchCondition integerSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "integer"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        conditionElement.Add(new XAttribute("type", searchHelper.ConvertIntegerSearchCondition(integerSearchCondition.Operator)));
        criteriaElement.Add(conditionElement);

        criteriaElement.Add(new XElement(brasaRioNamespace + "value", integerSearchCondition.Value));
      }

      if (condition is DecimalSearchCondition decimalSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "decimal"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        // Decimal operators share the integer conversion, just as the decimal case on load uses
        // ConvertIntegerSearchConditionBack.
        conditionElement.Add(new XAttribute("type", searchHelper.ConvertIntegerSearchCondition(decimalSearchCondition.Operator)));
        criteriaElement.Add(conditionElement);

        // LINQ to XML turns the decimal into text with XmlConvert, giving a culture-invariant form
        // that the invariant parse on load reads back.
        criteriaElement.Add(new XElement(brasaRioNamespace + "value", decimalSearchCondition.Value));
      }

      if (condition is FileSizeSearchCondition fileSizeSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "filesize"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        conditionElement.Add(new XAttribute("type", searchHelper.ConvertFileSizeSearchCondition(fileSizeSearchCondition.Operator)));
        // Units are added before the condition element, which is harmless because the loader finds
        // both by name.
        var unitElement = new XElement(brasaRioNamespace + "units", searchHelper.ConvertFileSizeUnit(fileSizeSearchCondition.Unit));
        criteriaElement.Add(unitElement);
        criteriaElement.Add(conditionElement);

        criteriaElement.Add(new XElement(brasaRioNamespace + "value", fileSizeSearchCondition.Value));
      }

      if (condition is UserSearchCondition userSearchCondition) {
        criteriaElement.Add(new XAttribute("type", "Username"));

        var conditionElement = new XElement(brasaRioNamespace + "condition");
        // A null or empty user name writes no value element and the condition type any; a named
        // user gets the value and equals.
        if (!string.IsNullOrEmpty(userSearchCondition.Value)) {
          criteriaElement.Add(new XElement(brasaRioNamespace + "value", userSearchCondition.Value));
          conditionElement.Add(new XAttribute("type", "equals"));
        }
        else {
          conditionElement.Add(new XAttribute("type", "any"));
        }
        criteriaElement.Add(conditionElement);


      }
    }
  }
}
