/*
 * Lets a PasswordBox's Password be bound through the attached BoundPassword property once
 * BindPassword is true. Typing raises PasswordChanged, which copies the text into BoundPassword,
 * and a change to BoundPassword from elsewhere is written back into the box. The private
 * UpdatingPassword flag is raised around the copy from the box so that this copy is not written
 * straight back into Password.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Helpers
{
    public static class PasswordHelper
    {
        public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached(
            "BoundPassword", typeof(string), typeof(PasswordHelper),
            new PropertyMetadata(string.Empty, (d, e) => OnBoundPasswordChanged(d, e)));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached(
            "BindPassword", typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false,
                (dp, e) => OnBindPasswordChanged(dp, e)));

        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordHelper),
                new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as PasswordBox;

            // BindPassword must already be true when BoundPassword changes, or the new value is
            // not pushed into the box; a value set before BindPassword stays unapplied.
            if (d == null || !GetBindPassword(d))
                return;

            // The handler is detached while Password is set so that this programmatic change does
            // not loop back into BoundPassword, then reattached.
            passwordBox.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string)e.NewValue;
            if (!GetUpdatingPassword(passwordBox))
                passwordBox.Password = newPassword;

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            if (!(dp is PasswordBox passwordBox))
            {
                return;
            }

            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;

            // Detaching for the old true value before attaching for the new one keeps the handler
            // subscribed at most once per box.
            if (oldValue)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if (newValue)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            // Setting BoundPassword runs OnBoundPasswordChanged synchronously, which sees the flag
            // and skips resetting Password while the user is typing.
            SetUpdatingPassword(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetUpdatingPassword(passwordBox, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
