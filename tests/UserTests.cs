/*
 * Checks user accounts against a fresh database copy made in the constructor, covering writing,
 * logging in, changing a password, refusing duplicates and keeping quoted names intact.
 */
using Xunit;

namespace PAInquiry.Tests
{
    public class UserTests
    {
        public UserTests()
        {
            // Only the fresh file matters; the returned Database is discarded.
            TestHome.FreshDatabase();
        }

        [Fact]
        public void WrittenUserLogsInAndUpdatedPasswordReplacesTheOld()
        {
            user nurse = new user();
            Assert.True(nurse.writeUser("nurse", "secret", "A"), nurse.userError);

            user login = new user();
            Assert.True(login.readUser("nurse", "secret"), login.userError);
            Assert.Equal("nurse", login.userName);
            Assert.Equal("A", login.userType);

            // After the update the new password logs in and the old one fails with the generic
            // message, so the password was replaced, not added.
            Assert.True(login.updateUser("nurse", "changed", "A", login.userID), login.userError);
            Assert.True(new user().readUser("nurse", "changed"));
            user old = new user();
            Assert.False(old.readUser("nurse", "secret"));
            Assert.Equal("Invalid User name or Password", old.userError);
        }

        [Fact]
        public void DuplicateUserIsRefusedAndQuotedNameRoundTrips()
        {
            // Apostrophes must survive both the write and the lookup; a second write with the same
            // name is refused whatever the password.
            Assert.True(new user().writeUser("O'Brien", "it's", "U"));
            user again = new user();
            Assert.False(again.writeUser("O'Brien", "it's", "U"));
            Assert.Equal("User O'Brien already exists", again.userError);
            Assert.False(new user().writeUser("O'Brien", "other", "U"));

            user login = new user();
            Assert.True(login.readUser("O'Brien", "it's"), login.userError);
            Assert.Equal("O'Brien", login.userName);
        }
    }
}
