namespace FontAgent.Tests.SetModule
{
    using Eldalor.Core.Events;
    using global::SetModule.ViewModels;
    using Prism.Events;
    using Xunit;

    public class SetViewModelTests
    {
        [Fact]
        public void AnActivationBeforeAnySetIsSelectedLeavesThePaneEmpty()
        {
            var events = new EventAggregator();
            var model = new SetViewModel(events);

            // The handler does not read the fonts; a list of them cannot be made where WPF is missing.
            events.GetEvent<FontActivatedEvent>().Publish(null);

            Assert.Null(model.Set);
        }
    }
}
