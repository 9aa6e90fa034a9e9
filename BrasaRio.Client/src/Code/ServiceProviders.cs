/*
 * Static, settable service slots for code without injection; DialogsService fills Dialogs from its
 * constructor.
 */
using Autofac;
using BrasaRio.Client.Core.Abstracts;

namespace BrasaRio.Client.Code;

internal static class ServiceProviders
   {
   internal static ITabsService Tabs { get; set; }
   internal static IApplicationService Application { get; set; }

   internal static IDialogsService Dialogs { get; set; }
   internal static IComponentContext Container { get; set; }
   }
