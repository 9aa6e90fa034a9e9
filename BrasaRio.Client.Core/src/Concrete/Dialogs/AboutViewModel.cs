/*
 * Supplies an about dialog with the running assembly's version and the process bitness, both set
 * once in the constructor.
 */
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Localizations.Properties.Core;

using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class AboutViewModel
        : BaseDialogViewModel
    {
        public AboutViewModel()
        {
            try
            {
                // Any failure reading the version is swallowed and leaves Version null.
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
            }

            Bits = CoreTerms.About_Label_32bit;

            // An 8-byte pointer means a 64-bit process and switches the label; a 4-byte pointer
            // keeps the 32-bit text.
            if (Marshal.SizeOf(typeof(IntPtr)) > 4)
            {
                Bits = CoreTerms.About_Label_64bit;
            }
        }

        public string Version { get; set; }

        public string Bits { get; set; }
    }
}
