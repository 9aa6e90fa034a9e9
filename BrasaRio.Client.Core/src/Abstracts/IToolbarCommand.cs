/*
 * Merges toolbar, relay, ICommand and IDisposable contracts, adding a settable integer icon type.
 */
using System;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Abstracts
{
    public interface IToolbarCommand : IBaseToolbarCommand, IRelayCommand, ICommand, IDisposable
    {
        int IconType { get; set; }
    }
}
