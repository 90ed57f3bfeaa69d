/*
 * Checks that AddItem puts the newest item first and that TrimItems keeps the newest ones.
 */
using Xunit;

namespace prireDex.Tests
{
    public class StatisticsCurveTests
    {
        [Fact]
        public void NewestItemsComeFirstAndStayWhenTrimmed()
        {
            StatisticsCurve scCurve = new StatisticsCurve();
            StatisticsItem siA = new StatisticsItem(1, "a");
            StatisticsItem siB = new StatisticsItem(2, "b");
            StatisticsItem siC = new StatisticsItem(3, "c");
            scCurve.AddItem(siA);
            scCurve.AddItem(siB);
            scCurve.AddItem(siC);
            Assert.Equal(new[] { siC, siB, siA }, scCurve.GetItems());

            // Trimming to 2 drops the oldest item, a, from the end.
            scCurve.TrimItems(2);
            Assert.Equal(new[] { siC, siB }, scCurve.GetItems());
        }
    }
}
