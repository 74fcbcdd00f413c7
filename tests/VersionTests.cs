/*
 * Checks Version with xUnit: text written by ToString parses back equal, a change in any one of
 * the three numbers counts as different, a trailing newline is ignored, and empty or malformed
 * text equals zero.
 */
using Xunit;

namespace GameLauncher.Tests
{
    public class VersionTests
    {
        [Fact]
        public void ToStringRoundTripsThroughVersionFile()
        {
            Version version = new Version("1.0.2");

            Assert.Equal("1.0.2", version.ToString());
            // Reparsing the printed form must give no difference.
            Assert.False(new Version(version.ToString()).IsDifferentThan(version));
        }

        [Fact]
        public void DifferenceInAnyNumberIsDifferent()
        {
            Version local = new Version("1.2.3");

            Assert.True(new Version("2.2.3").IsDifferentThan(local));
            Assert.True(new Version("1.3.3").IsDifferentThan(local));
            Assert.True(new Version("1.2.4").IsDifferentThan(local));
            Assert.False(new Version("1.2.3").IsDifferentThan(local));
        }

        [Fact]
        public void TrailingNewlineIsIgnored()
        {
            Assert.False(new Version("1.2.3\r\n").IsDifferentThan(new Version("1.2.3")));
        }

        [Fact]
        public void EmptyOrMalformedTextIsZero()
        {
            Assert.False(new Version("").IsDifferentThan(Version.zero));
            // A non-numeric middle part zeroes every field, not just minor.
            Assert.False(new Version("1.x.3").IsDifferentThan(Version.zero));
        }
    }
}
