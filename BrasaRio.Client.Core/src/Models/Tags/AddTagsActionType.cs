/*
 * Holds three enums: kinds of tag-adding action, kinds of tag update, and the step after creating
 * a document. Only the last carries Description attributes.
 */
namespace BrasaRio.Client.Core.Models.Tags
{
  public enum AddTagsActionType
  {
    AddDocumentTags,
    AddFolderTags,
    AddFolderColumns,
    AddDocumentTagsForFolder,
    AddSearchConditions,
    AddMergeTags
  }

  public enum UpdateTagsActionType
  {
    UpdateDocument,
    CheckingIn,
    CreateFromMaster,
    NewFiles
  }

  /// <summary>
  /// Each member's Description attribute holds display text, readable through reflection on
  /// System.ComponentModel.DescriptionAttribute.
  /// </summary>
  public enum ActionAfterCreateDocumentType
  {
    [System.ComponentModel.Description("Check Out and Open ")]
    CheckOutAndOpen,
    [System.ComponentModel.Description("View")]
    View,
    [System.ComponentModel.Description("Do nothing")]
    DoNothing
  }
}
