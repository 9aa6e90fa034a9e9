// Stand-in of System.Windows.Interactivity's EventTrigger for building and running the BrasaRio client
// without the vendor's library: runs its actions when the element's CLR event named EventName is raised.
namespace System.Windows.Interactivity
{
    public class EventTrigger : EventTriggerBase<object>
    {
        public string EventName { get; set; } = "Loaded";

        protected override string GetEventName() => EventName;
    }
}
