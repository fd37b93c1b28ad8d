/*
 * Checks when the shell may reuse an open screen for an EDRFormScreenSubject: the object key and
 * the form key must both match, and a subject of the plain ScreenSubject type is refused.
 */
using BelneLia.ExchangerDesign.UserInterface;
using BelneLia.Visualisation.CommonShell;
using Xunit;

namespace BelneLia.ExchangerDesign.UserInterface.Tests
{
    public class EDRFormScreenSubjectTests
    {
        private static EDRFormScreenSubject Subject(string objectKey, string formKey)
        {
            return new EDRFormScreenSubject { ObjectKey = objectKey, FormKey = formKey };
        }

        [Fact]
        public void ShellReusesAnOpenScreenOnlyForTheSameObjectAndForm()
        {
            // The second and third checks each change only one key from the open subject, so each
            // key on its own is shown to decide a refusal.
            var open = Subject("E-100", "Browser");

            Assert.True(open.SatisfiesScreenRequirements(Subject("E-100", "Browser")));
            Assert.False(open.SatisfiesScreenRequirements(Subject("E-100", "Progress")));
            Assert.False(open.SatisfiesScreenRequirements(Subject("E-200", "Browser")));
            Assert.False(open.SatisfiesScreenRequirements(new ScreenSubject()));
        }
    }
}
