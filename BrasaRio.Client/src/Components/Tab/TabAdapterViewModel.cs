/*
 * Wraps one TabViewModel for display and exposes its bars, list, details panel, spinner and shade
 * models, and it registers that model for disposal along with its own subscriptions. Message-hub
 * requests to show a folder in this tab set TabPath. Both those requests and reload requests turn
 * FocusTab off and then on. A close is agreed only under a MainViewModel parent, and a completed
 * close then disposes the adapter.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Components.Tab
{
	public class TabAdapterViewModel : Code.BaseScreenModel
	{
		private string tabPath;
		public string TabPath
		{
			get => tabPath;
			set
			{
				tabPath = value;
				NotifyOfPropertyChange(nameof(TabPath));
			}
		}

		public LeftBarViewModel LeftBar => TabViewModel.LeftBar;
		public BottomBarViewModel BottomBar => TabViewModel.BottomBar;
		public CollapseLeftBarButtonViewModel LeftBarButton => TabViewModel.LeftBarButton;
		public ListViewViewModel ListView => TabViewModel.ListView;
		public DetailsPanelViewModel DetailsPanel => TabViewModel.DetailsPanel;
		public TabViewModel TabViewModel { get; }
		public SpinnerViewModel SpinnerModel { get; set; }
		public bool FocusTab { get; set; }
		public BlockScreenViewModel ShadeScreenModel { get; set; }

		public TabAdapterViewModel(TabViewModel tabViewModel, IMessageHub messageHub)
		{
			TabViewModel = tabViewModel;
			RegisterForDispose(TabViewModel);
			SpinnerModel = tabViewModel.ListView.SpinnerModel;
			ShadeScreenModel = tabViewModel.ShadeScreenModel;

			// The filter on TabId keeps folder requests meant for other tabs from changing this
			// one.
			var showFolderSubscription = messageHub.Messages<ShowFolderRequested>()
				.Where(e => e.TabId == tabViewModel.TabId)
				.Subscribe(e =>
				{
					FocusTab = false;
					TabPath = e.Folder.Path.ToString();
					FocusTab = true;
				});
			RegisterForDispose(showFolderSubscription);

			var reloadSubscription = messageHub.Messages<CommonChangeRequest>()
				.Where(e => e.Action == CommonAction.ReloadRackspace)
				.Subscribe(_ =>
				{
					FocusTab = false;
					FocusTab = true;
				});
			RegisterForDispose(reloadSubscription);
		}

		public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
		{
			// The close is agreed only when the parent is a MainViewModel; otherwise it is
			// refused.
			if (Parent is MainViewModel mvm)
			{
				// The count is taken while this tab is still a child, so 2 means one tab will
				// remain, and SingleTab becomes true.
				mvm.SingleTab = mvm.GetChildren().Count() == 2;
				return Task.FromResult(true);
			}

			return Task.FromResult(false);
		}

		public override async Task TryCloseAsync(bool? dialogResult = null)
		{
			// Whatever dialogResult the caller passes, null goes to the base, and the registered
			// TabViewModel and subscriptions are released after that.
			await base.TryCloseAsync(null);
			Dispose();
		}
	}
}
