using System;

namespace BrasaRio.Client.Core.Concrete.Base
{
    /// <summary>
    /// Base of the view models that live inside one tab; TabId tells whose messages they take.
    /// </summary>
    public class BaseTabViewModel : BaseViewModel
    {
        public Guid TabId { get; set; }
    }
}
