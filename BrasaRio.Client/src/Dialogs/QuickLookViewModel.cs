/*
 * Adds Caliburn.Micro deactivation to the shared quick-look view model: it marks itself inactive,
 * drops its preview model, awaits any Deactivated handlers, and for attachments then publishes a
 * set-attachment request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using BrasaRio.Client.Core.Concrete.Components;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Dialogs;

/// <inheritdoc cref="IDeactivate" />
/// <inheritdoc cref="BaseQuickLookViewModel" />
public class QuickLookViewModel(
    object parameters,
    IFoldersService foldersService,
    IDocumentsService documentsService,
    IMessageHub messageHub,
    DocumentPreviewModel previewModel,
    IUiPreferencesService uiPreferencesService)
    : BaseQuickLookViewModel(parameters, foldersService, documentsService, messageHub, previewModel,
        uiPreferencesService), IDeactivate
{
    /// <inheritdoc />
    public event EventHandler<DeactivationEventArgs>? AttemptingDeactivation;

    /// <inheritdoc />
    public event AsyncEventHandler<DeactivationEventArgs>? Deactivated;


    /// <inheritdoc />
    public async Task DeactivateAsync(bool close, CancellationToken cancellationToken = default)
    {
        // Marked inactive and preview released before handlers run, so they see the final state.
        IsActive = false;
        PreviewModel = null;
        if (Deactivated != null)
            await Deactivated(this, new DeactivationEventArgs());

        // The attachment request is published only after every Deactivated handler has completed.
        if (IsAttachment)
        {
            PublishSetAttachmentRequest();
        }
    }
}
