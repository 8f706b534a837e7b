namespace FontAgent.Tests.Toolbar
{
    using System.ComponentModel.DataAnnotations;
    using MainToolbarModule.ViewModels;
    using Xunit;

    /// <summary>
    /// The trial form's field rules, through the view model the RequestTrialView binds. Sending the
    /// request (OnRequestTrial) shows WPF alerts and cannot run here.
    /// </summary>
    public class RequestTrialViewModelTests
    {
        private static RequestTrialViewModel NewForm()
        {
            // The container, events, regions and settings are used only when the request is sent.
            return new RequestTrialViewModel(null, null, null, null);
        }

        [Fact]
        public void AMalformedNameIsRefusedAsInvalidAndTheNameBeforeItKept()
        {
            var form = NewForm();
            form.LastName = "O'Neil";

            var error = Assert.Throws<ValidationException>(() => form.LastName = "o'neil");

            Assert.Equal("Last Name is required!", error.Message);
            Assert.Equal("O'Neil", form.LastName);
        }

        [Fact]
        public void AnUntouchedFieldShowsNoErrorThoughTheFormIsIncomplete()
        {
            var form = NewForm();
            form.FirstName = "Anne";

            Assert.Null(form["LastName"]);
            Assert.Equal("Last name is required!", form.Error);
        }
    }
}
