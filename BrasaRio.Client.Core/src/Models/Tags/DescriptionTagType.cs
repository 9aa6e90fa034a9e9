/*
 * Tag data types with implicit values 0–8, each paired through a Description attribute with
 * display text that can be read by reflection on the enum field.
 */
namespace BrasaRio.Client.Core.Models.Tags
{
  public enum DescriptionTagType
  {
    [System.ComponentModel.Description("Date")]
    Date,
    [System.ComponentModel.Description("Decimal")]
    Decimal,
    [System.ComponentModel.Description("Integer")]
    Integer,
    [System.ComponentModel.Description("Text")]
    Text,
    /// <summary>
    /// The display text differs from the member name: MultilineText shows as "Multi-line Text".
    /// </summary>
    [System.ComponentModel.Description("Multi-line Text")]
    MultilineText,
    [System.ComponentModel.Description("Decimals List")]
    DecimalsList,
    [System.ComponentModel.Description("Integers List")]
    IntegersList,
    [System.ComponentModel.Description("Text List")]
    TextList,
    /// <summary>
    /// FileSize is the last member, value 8, so new types appended after it keep earlier values
    /// stable.
    /// </summary>
    [System.ComponentModel.Description("File Size")]
    FileSize
  }
}
