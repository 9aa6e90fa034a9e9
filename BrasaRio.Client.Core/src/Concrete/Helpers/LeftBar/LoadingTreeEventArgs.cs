/*
 * Carries a left-bar tree together with a flag saying whether its loading is still in progress;
 * both are fixed at construction.
 */
using BrasaRio.Client.Core.Models;

using System;

namespace BrasaRio.Client.Core.Concrete.Helpers.LeftBar
{
    internal class LoadingTreeEventArgs
        : EventArgs
    {
        public LeftBarCollection Tree { get; }

        public bool InProgress { get; }

        public LoadingTreeEventArgs(LeftBarCollection tree, bool inProgress)
        {
            Tree = tree;
            InProgress = inProgress;
        }
    }
}
