/*
 * A plain DependencyObject carrying two bindable values, an emptiness flag and a tag type, so XAML
 * bindings can set them and code holding the wrapper can read them.
 */
using System.Windows;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.ValidationRules
{
    public class InternalWrapper : DependencyObject
    {
        /// <summary>
        /// Defaults to false, so IsNotEmpty reads false until something sets or binds it.
        /// </summary>
        public static readonly DependencyProperty IsNotEmptyProperty =
            DependencyProperty.Register(
                "IsNotEmpty",
                typeof(bool),
                typeof(InternalWrapper),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// CLR wrapper over the dependency property. Bindings set the value through the property
        /// system, not through this setter.
        /// </summary>
        public bool IsNotEmpty
        {
            get { return (bool)GetValue(IsNotEmptyProperty); }
            set { SetValue(IsNotEmptyProperty, value); }
        }

        /// <summary>
        /// Defaults to TagType.String when nothing is bound.
        /// </summary>
        public static readonly DependencyProperty TagTypeProperty =
            DependencyProperty.Register(
                "TagType",
                typeof(TagType),
                typeof(InternalWrapper),
                new FrameworkPropertyMetadata(TagType.String));

        /// <summary>
        /// Reads and writes go through the dependency property, so a bound value replaces the
        /// default String.
        /// </summary>
        public TagType TagType
        {
            get { return (TagType)GetValue(TagTypeProperty); }
            set { SetValue(TagTypeProperty, value); }
        }
    }
}
