/*
 * File name, whether a forced action is allowed and its title, and callbacks to force, retry or
 * cancel.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class FileInUseParameters
    {
        public string FileName { get; set; }
        public bool CanDoForce { get; set; }
        public string ForceActionTitle { get; set; }
        public Action OnForceCheckIn { get; set; }
        public Action OnTryAgain { get; set; }
        public Action OnCancel { get; set; }
    }
}
