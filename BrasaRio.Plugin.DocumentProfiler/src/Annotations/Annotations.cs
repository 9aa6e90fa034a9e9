/*
 * Declares flag and value enumerations and a method attribute for annotating code; the attribute
 * marks OnPropertyChanged in the panel view model.
 */
namespace BrasaRio.Plugin.DocumentProfiler.Annotations
{
   using System;

   public enum AssertionConditionType
   {
      IS_TRUE = 0,
      IS_FALSE = 1,
      IS_NULL = 2,
      IS_NOT_NULL = 3,
   }

   [Flags]
   public enum CollectionAccessType
   {
      None = 0,
      Read = 1,
      ModifyExistingContent = 2,
      /// <summary>
      /// 6 sets bit 2 (ModifyExistingContent) plus bit 4, which has no named member.
      /// </summary>
      UpdatedContent = 6,
   }

   [Flags]
   public enum ImplicitUseKindFlags
   {
      /// <summary>
      /// 7 combines Access, Assign and InstantiatedWithFixedConstructorSignature (1 | 2 | 4).
      /// </summary>
      Default = 7,
      Access = 1,
      Assign = 2,
      InstantiatedWithFixedConstructorSignature = 4,
      InstantiatedNoFixedConstructorSignature = 8,
   }

   [Flags]
   public enum ImplicitUseTargetFlags
   {
      Default = 1,
      Itself = 1,
      Members = 2,
      WithMembers = 3,
   }

   /// <summary>
   /// Marks the method that raises PropertyChanged for the property named by its argument.
   /// </summary>
   [AttributeUsage(AttributeTargets.Method)]
   public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
   {
   }
}
