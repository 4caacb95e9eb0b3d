/*
 * Drives the Registration form built by Program.CreateRegistration through its on-line and key
 * handlers. It checks that a refused product code or key shows the refusal and leaves success
 * false.
 */
using Allies.Security;
using Xunit;

namespace PAInquiry.Tests
{
    public class RegistrationTests
    {
        private readonly Registration reg;

        public RegistrationTests()
        {
            reg = Program.CreateRegistration(TestHome.FreshDatabase());
            reg.Show();
        }

        [Fact]
        public void RegisterOnLineShowsTheRefusal()
        {
            TestHome.Find(reg, "tb_SerialNumber").Text = "ABCD-1234-EFGH";
            // The on-line path copies KeyValidator's reason verbatim into the feedback label and
            // keeps the done button hidden.
            TestHome.Click(reg, "Register_Click");

            Assert.False(string.IsNullOrEmpty(KeyValidator.ValidationError));
            Assert.Equal(KeyValidator.ValidationError, TestHome.Find(reg, "lbl_Feedback").Text);
            Assert.False(reg.success);
            Assert.False(TestHome.Find(reg, "btn_done").Visible);
            reg.Close();
        }

        [Fact]
        public void RegisterWithKeyRefusesTheKey()
        {
            TestHome.Find(reg, "tb_SerialNumber").Text = "ABCD-1234-EFGH";
            TestHome.Find(reg, "tb_RegistrationKey").Text = "KEY1-KEY2-KEY3";
            TestHome.Click(reg, "ValidateRegistration_Click");

            // The key path's label starts with the form's own wording, not with
            // KeyValidator.ValidationError.
            Assert.StartsWith("Your entered Registration Key is not valid", TestHome.Find(reg, "lbl_Feedback").Text);
            Assert.False(reg.success);
            reg.Close();
        }
    }
}
