using System;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class UtilityTests
    {
        [Theory]
        [InlineData("2026-12-04", "2026-12-07", 2)]  // Friday over the weekend to Monday
        [InlineData("2026-12-05", "2026-12-07", 1)]  // starts on Saturday
        [InlineData("2026-12-06", "2026-12-06", 0)]  // a lone Sunday
        [InlineData("2026-12-07", "2026-12-12", 5)]  // ends on Saturday
        [InlineData("2026-12-07", "2026-12-20", 10)] // two whole weeks
        [InlineData("2026-12-07", "2026-12-16", 8)]  // a whole week and three days
        public void BusinessDaysUntil_CountsWeekdaysBothEndsIncluded(string sFirst, string sLast, int nExpected)
        {
            Assert.Equal(nExpected, Utility.BusinessDaysUntil(DateTime.Parse(sFirst).AddHours(17), DateTime.Parse(sLast)));
        }

        [Fact]
        public void BusinessDaysUntil_ThrowsWhenFirstDayIsLater()
        {
            Assert.Throws<ArgumentException>(() => Utility.BusinessDaysUntil(new DateTime(2026, 12, 8), new DateTime(2026, 12, 7)));
        }
    }
}
